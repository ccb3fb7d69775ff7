using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

// See ..\AssemblyInfo.cs for the common assembly description.
// See ..\AssemblyReleaseNotes.txt for the list of changes / release notes.

internal static class AssemblyAttributeInfo
{
    /// <summary>
    /// The file version number in the <c>AssemblyFileVersion</c> attribute.<br/>
    /// Use an arbitrary four-digit number (<i>w.x.y.z</i>). Example: 0.3.560.10101<br/>
    /// Format: <i>Major</i>.<i>Minor</i>.<i>Build</i>.<i>Rev</i><br />
    /// Scheme: Use the current date and the daily number of compilations<br />
    /// <i>Build</i>:<br />
    /// - New<c>Major</c> when the build breaks backwards compatibility. (Increase to the next hundred.)<br />
    /// - New<c>Minor</c> when the build adds significant functionality. (Increase to the next hundred.)<br />
    /// - New<c>Rev</c> when the build fixes a problem. (Increase to the next hundred.)<br />
    /// - New daily <c>Build</c>?
    /// </summary>
    public const string FileVersion = "1.1.0.7";

    /// <summary>
    /// Must match the file version number in <c>AssemblyFileVersion</c>. Must be smaller than any future version number.
    /// </summary>
    public const string ProductVersion = "1.1";

    #region Values not modified during release
    
    /// <summary>
    /// Name of the company that owns the product
    /// </summary>
    public const string CompanyName = "Contoso Devices Ltd.";

    /// <summary>
    /// Copyright year from ..
    /// </summary>
    private const string FirstRelease = "2020";

    /// <summary>
    /// .. to the year of the last release in which a significant (new) functionality was added.<br/>
    /// Recompilations because of library updates or minor adaptations typically do not require an adaptation of this year. 
    /// </summary>
    private const string CurrentYear = "2024";

    /// <summary>
    /// Concatenating two constants is done at compile time, so the result is still a const and can
    /// be passed as an attribute argument. The format is first year, a hyphen, then the current
    /// year. FirstRelease stays fixed. Change CurrentYear only when a release adds significant
    /// functionality.
    /// </summary>
    public const string CopyrightYears = FirstRelease + "-" + CurrentYear;

    #endregion
}
