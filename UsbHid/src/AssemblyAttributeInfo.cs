/// <summary>
/// Version and company strings for the assembly's file attributes.
/// </summary>
internal static class AssemblyAttributeInfo
{
    public const string FileVersion = "1.0.0.15";
    public const string ProductVersion = "1.0";
    public const string CompanyName = "Contoso Devices Ltd";
    public const string CopyrightYears = "2020-2024";

    const string FirstRelease = "2020";
    const string CurrentYear = "2024";
}
