namespace GUI
{
    /// <summary>
    /// Process-wide objects of the module's application code.
    /// </summary>
    public static class Program
    {
        public static DB.Dao dao;
    }
}
