// Replacement for ADODB (Microsoft ActiveX Data Objects) with only the members the add-in uses. It does the
// work through System.Data.SqlClient: the OLE DB connection string becomes a SqlClient one, and a recordset
// reads all its rows at once, as ADO's client cursor does.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ADODB
{
    public enum CursorLocationEnum { adUseServer = 2, adUseClient = 3 }
    public enum CursorTypeEnum { adOpenUnspecified = -1 }
    public enum LockTypeEnum { adLockUnspecified = -1 }
    public enum CommandTypeEnum { adCmdStoredProc = 4 }
    public enum DataTypeEnum { adInteger = 3, adDouble = 5, adDate = 7, adVarWChar = 202 }
    public enum ParameterDirectionEnum { adParamInput = 1 }

    public class Connection
    {
        internal SqlConnection sql;
        public CursorLocationEnum CursorLocation { get; set; } = CursorLocationEnum.adUseServer;
        public int CommandTimeout { get; set; } = 30;

        /// <summary>Opens the connection; keywords only OLE DB knows (Provider, Auto Translate...) are left out.</summary>
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            var builder = new SqlConnectionStringBuilder();
            foreach (string part in ConnectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim(), value = part.Substring(eq + 1).Trim();
                if (key.Equals("Use Encryption for Data", StringComparison.OrdinalIgnoreCase)) key = "Encrypt";
                try { builder[key] = value; }
                catch (ArgumentException) { }
            }
            if (UserID != "") builder.UserID = UserID;
            if (Password != "") builder.Password = Password;
            sql = new SqlConnection(builder.ConnectionString);
            sql.Open();
        }

        /// <summary>
        /// Closing a connection that was never opened throws NullReferenceException here, whereas
        /// ADO raises a COM error.
        /// </summary>
        public void Close() { sql.Close(); }
    }

    public class ConnectionClass : Connection { }

    public class Command
    {
        public Connection ActiveConnection { get; set; }
        public string CommandText { get; set; }
        public CommandTypeEnum CommandType { get; set; }
        public Parameters Parameters { get; } = new Parameters();

        public Parameter CreateParameter(string Name, DataTypeEnum Type, ParameterDirectionEnum Direction, int Size, object Value)
        {
            // Direction is ignored, so every parameter is input-only. Any type other than
            // adInteger, adDouble and adDate becomes nvarchar.
            var p = new SqlParameter(Name, Type == DataTypeEnum.adInteger ? SqlDbType.Int : Type == DataTypeEnum.adDouble ? SqlDbType.Float
                : Type == DataTypeEnum.adDate ? SqlDbType.DateTime : SqlDbType.NVarChar) { Value = Value ?? DBNull.Value };
            if (Size > 0) p.Size = Size;
            return new Parameter { sql = p };
        }
    }

    public class CommandClass : Command { }

    public class Parameter
    {
        internal SqlParameter sql;
    }

    public class Parameters
    {
        internal readonly List<Parameter> list = new List<Parameter>();
        /// <summary>Adds a parameter; as in ADO, a text parameter needs its Size set first.</summary>
        public void Append(object Object)
        {
            var p = (Parameter)Object;
            if (p.sql.SqlDbType == SqlDbType.NVarChar && p.sql.Size == 0)
                throw new System.Runtime.InteropServices.COMException("Parameter object is improperly defined. Inconsistent or incomplete information was provided.", unchecked((int)0x800A0E7C));
            list.Add(p);
        }
    }

    public class Recordset
    {
        internal readonly List<object[]> rows = new List<object[]>();
        internal int position;
        bool client;
        public object ActiveConnection { get; set; }
        public Fields Fields { get; } = new Fields();
        /// <summary>The number of rows; -1 under a server-side cursor, as with ADO's forward-only cursor.</summary>
        public int RecordCount { get { return client ? rows.Count : -1; } }

        /// <summary>Runs SQL text or a Command and reads all of its rows.</summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
            // CursorType, LockType and Options are ignored, and every row is read even under
            // adUseServer. Only RecordCount then reports -1.
            var cmd = Source as Command;
            var cn = cmd != null ? cmd.ActiveConnection : (ActiveConnection as Connection ?? (Connection)this.ActiveConnection);
            var sql = new SqlCommand(cmd != null ? cmd.CommandText : (string)Source, cn.sql) { CommandTimeout = cn.CommandTimeout };
            if (cmd != null && cmd.CommandType == CommandTypeEnum.adCmdStoredProc) sql.CommandType = System.Data.CommandType.StoredProcedure;
            if (cmd != null) foreach (Parameter p in cmd.Parameters.list) sql.Parameters.Add(p.sql);
            client = cn.CursorLocation == CursorLocationEnum.adUseClient;
            using (var reader = sql.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++) Fields.list.Add(new Field { Name = reader.GetName(i) });
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
            }
        }

        public void Close()
        {
            rows.Clear();
            Fields.list.Clear();
            position = 0;
        }
    }

    public class RecordsetClass : Recordset { }

    public class Fields
    {
        internal readonly List<Field> list = new List<Field>();
        public int Count { get { return list.Count; } }
        /// <summary>
        /// Only a number works as the index here. A field name, which ADO also accepts, throws
        /// InvalidCastException.
        /// </summary>
        public Field this[object Index] { get { return list[(int)Index]; } }
    }

    public class Field
    {
        public string Name { get; internal set; }
    }
}
