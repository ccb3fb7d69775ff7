internal static class AssemblyAttributeInfo {
    public const string FileVersion = "1.0.0.15";
    public const string ProductVersion = "1.0";
    public const string CompanyName = "Callarix Digital Health GmbH";
    /// <summary>
    /// Concatenated at compile time, giving "2020-2024".
    /// </summary>
    public const string CopyrightYears = FirstRelease + "-" + CurrentYear;

    private const string FirstRelease = "2020";
    private const string CurrentYear = "2024";
}
