namespace Microsoft.Office.Core { }
