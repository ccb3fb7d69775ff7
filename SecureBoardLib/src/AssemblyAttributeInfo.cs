internal static class AssemblyAttributeInfo
{
	public const string FileVersion = "1.0.0.15";
	public const string ProductVersion = "1.0";
	public const string CompanyName = "Contoso Devices Ltd";

	private const string FirstRelease = "2020";
	private const string CurrentYear = "2024";
	/// <summary>
	/// Built as FirstRelease-CurrentYear.
	/// </summary>
	public const string CopyrightYears = FirstRelease + "-" + CurrentYear;
}
