internal static class AssemblyAttributeInfo
{
    public const string FileVersion = "1.0.0.15";
    public const string ProductVersion = "1.0";
    public const string CompanyName = "Example Vendor GmbH";
    public const string CopyrightYears = "2020-2024";

    private const string FirstRelease = "2020";
    private const string CurrentYear = "2024";
}
