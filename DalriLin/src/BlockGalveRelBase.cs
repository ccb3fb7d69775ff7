#region

using System.ComponentModel;

#endregion

namespace DalriLin
{
  /// <summary>
  /// These four empty classes carry DesignerCategory("") so Visual Studio opens the file as code
  /// rather than in the form designer that Wizard.cs uses.
  /// </summary>
  [DesignerCategory("")]   // (prevents Wizard.cs designer from modifying this file)
  internal class BlockGalveRelBaseExecution
  {
  }

  [DesignerCategory("")]   // (prevents Wizard.cs designer from modifying this file)
  internal class BlockGalveRelBaseLoad
  {
  }

  [DesignerCategory("")]   // (prevents Wizard.cs designer from modifying this file)
  internal class BlockGalveRelBaseSave
  {
  }

  [DesignerCategory("")]   // (prevents Wizard.cs designer from modifying this file)
  internal class BlockGalveRelBaseTask
  {
  }
}
