namespace WeldingCommon
{
    /// <summary>
    /// env.json 에 기록되는 문자열
    /// </summary>
    public class CommonRecipeIds
    {
        /// <summary>
        /// This string is stored in env.json, so renaming it breaks existing files.
        /// </summary>
        public const string ScannerObjectTeaching = nameof(ScannerObjectTeaching);
    }
}
