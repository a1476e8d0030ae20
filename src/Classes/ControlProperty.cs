namespace ZalneLia.Classes
{
    /// <summary>
    /// Kept in the Tag of a parameter control: the field or @variable it stands for and how it is checked.
    /// </summary>
    public class ControlProperty
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public bool AllowEmpty { get; set; }
        public bool IsNew { get; set; }
    }
}
