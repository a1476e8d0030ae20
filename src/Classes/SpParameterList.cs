namespace ZalneLia.Classes
{
    /// <summary>
    /// A stored procedure parameter as the view file keeps it; all values are text, so ParamOrder sorts as text.
    /// </summary>
    public class SpParameterList
    {
        public string ParamName { get; set; }
        public string ParamType { get; set; }
        public string ParamValue { get; set; }
        public string ParamOrder { get; set; }
    }
}
