using System.Reflection;

[assembly: AssemblyCompany(AssemblyAttributeInfo.CompanyName)]
[assembly: AssemblyFileVersion(AssemblyAttributeInfo.FileVersion)]
[assembly: AssemblyInformationalVersion(AssemblyAttributeInfo.ProductVersion)]

internal static class AssemblyAttributeInfo
{
    public const string FileVersion = "1.0.0.15";
    public const string ProductVersion = "1.0";
    public const string CompanyName = "Contoso Devices Ltd";
}
