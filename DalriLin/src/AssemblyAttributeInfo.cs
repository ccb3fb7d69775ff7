#region

using System.Reflection;
using System.Runtime.InteropServices;

#endregion

[assembly: AssemblyTitle("GalveRel")]
[assembly: AssemblyDescription("GalveRel Library")]
[assembly: AssemblyCompany(AssemblyAttributeInfo.CompanyName)]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("© " + AssemblyAttributeInfo.CopyrightYears + " " + AssemblyAttributeInfo.CompanyName)]
[assembly: AssemblyVersion(AssemblyAttributeInfo.FileVersion)]
[assembly: AssemblyFileVersion(AssemblyAttributeInfo.FileVersion)]
[assembly: ComVisible(false)]

internal static class AssemblyAttributeInfo
{
  public const string FileVersion = "1.1.0.7";
  public const string ProductVersion = "1.1";

  public const string CompanyName = "Example Software Ltd";
  /// <summary>
  /// Joins the two private constants with a hyphen at compile time, which C# allows even though
  /// they are declared below.
  /// </summary>
  public const string CopyrightYears = FirstRelease + "-" + CurrentYear;

  private const string CurrentYear = "2024";
  private const string FirstRelease = "2023";
}
