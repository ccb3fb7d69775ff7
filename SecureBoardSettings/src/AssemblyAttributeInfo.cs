/*
 * Stamps this assembly's company, file version and informational version from the constants below,
 * and lets an assembly named Tests reach its internal members.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyCompany(AssemblyAttributeInfo.CompanyName)]
[assembly: AssemblyFileVersion(AssemblyAttributeInfo.FileVersion)]
[assembly: AssemblyInformationalVersion(AssemblyAttributeInfo.ProductVersion)]
[assembly: InternalsVisibleTo("Tests")]


internal static class AssemblyAttributeInfo
{
    public const string FileVersion = "1.0.0.1";
    public const string ProductVersion = "1.0";
    public const string CompanyName = "Example Company";

    public const string CopyrightYears = "2024";

    private const string FirstRelease = "2024";
    private const string CurrentYear = "2024";
}
