/*
 * Supplies the wizard's user-interface text for each culture, plus the base types for wizard tasks
 * and their settings. Localization maps a CultureInfo to a label, title, file-dialog filter or
 * format string. It picks the text by two-letter language and, for Chinese, by Windows script
 * name, and falls back to English. WizardTask adds a bit set of options to an ApplicationTask and
 * exposes three of them as properties. WizardSettings holds trimmed input and output paths and
 * builds command lines from them. CreateTaskBatch writes such a line to a batch file with
 * localized progress and result messages, and CreateRestartArguments returns one without the
 * silent switch.
 */
#region

using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;

#endregion

namespace DalriLin
{
  /// <summary>
  /// Each method switches on culture.TwoLetterISOLanguageName, so a null culture throws
  /// NullReferenceException. A language without a case gets the English text, either from the
  /// return after the switch or from its default branch.
  /// </summary>
  internal static class Localization
  {
    // menu "About..."
    public static string GetMenuAbout(CultureInfo culture)
    {
      // An & marks the next character as the keyboard access key in Windows Forms menus and
      // buttons. In the Korean and Chinese texts it sits in parentheses, e.g. (&A).
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Inf&o...";
        case "fr": return "&A propos de";
        case "es": return "&Acerca de...";
        case "it": return "Inf&ormazioni su";
        case "ko": return "정보(&A)...";
        case "zh":
          // Simplified and traditional Chinese share the code zh, so
          // ThreeLetterWindowsLanguageName (CHS or CHT) tells them apart.
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "关于(&A)...";
            case "CHT": return "關於(&A)...";
          }

          break;
      }

      // Reached for languages without a case, and for a zh culture whose Windows name is neither
      // CHS nor CHT, since that case breaks out of the outer switch.
      return "&About...";
    }

    // dialog button "Next"
    public static string GetButtonNext(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Weiter";
        case "fr": return "&Suivant";
        case "es": return "&Siguiente";
        case "it": return "&Avanti";
        case "ko": return "다음(&N)";
        // One text serves both Chinese scripts here, so no nested switch is needed.
        case "zh": return "下一步(&N)";
      }

      return "&Next";
    }

    // dialog button "Back"
    public static string GetButtonBack(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Zurück";
        case "fr": return "&Précédent";
        case "es": return "&Atrás";
        case "it": return "&Indietro";
        case "ko": return "뒤로(&B)";
        case "zh": return "上一步(&B)";
      }

      return "&Back";
    }

    // dialog button "Finish"
    public static string GetButtonFinish(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Fertigstellen";
        case "fr": return "&Terminer";
        case "es": return "&Finalizar";
        case "it": return "&Fine";
        case "ko": return "마침(&F)";
        case "zh": return "完成(&F)";
      }

      return "&Finish";
    }

    // dialog button "Generate"
    public static string GetButtonGenerate(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Erzeugen";
        case "fr": return "&Générer";
        case "es": return "&Generar";
        case "it": return "&Genera";
        case "ko": return "생성(&G)";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "生成(&G)";
            case "CHT": return "產生(&G)";
          }

          break;
      }

      return "&Generate";
    }

    // dialog button "Finished"
    public static string GetButtonFinished(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Fertig";
        case "fr": return "&Terminé";
        case "es": return "&Finalizado";
        case "it": return "&Finito";
        case "ko": return "완료(&F)";
        case "zh": return "已完成(&F)";
      }

      return "&Finished";
    }

    // dialog button "Cancel"
    public static string GetButtonCancel(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Abbrechen";
        case "fr": return "Annuler";
        case "es": return "Cancelar";
        case "it": return "Annulla";
        case "ko": return "취소";
        case "zh": return "取消";
      }

      return "Cancel";
    }

    // dialog title "Select Task"
    public static string GetTaskPageTitle(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Vorgang auswählen";
        case "fr": return "Sélection de la tâche";
        case "es": return "Seleccionar tarea";
        case "it": return "Selezione attività";
        case "ko": return "작업 셀 선택";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "选择任务";
            case "CHT": return "選取任務";
          }

          break;
      }

      return "Select Task";
    }

    // dialog title "Select File"
    public static string GetLoadFilePageTitle(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Datei auswählen";
        case "fr": return "Sélectionner un fichier";
        case "es": return "Seleccionar archivo";
        case "it": return "Selezione file";
        case "ko": return "파일 선택";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "选择文件";
            case "CHT": return "選取檔案";
          }

          break;
      }

      return "Select File";
    }

    // dialog title "Select Folder"
    public static string GetLoadFolderPageTitle(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Ordner auswählen";
        case "fr": return "Sélectionner un dossier";
        case "es": return "Seleccionar carpeta";
        case "it": return "Selezione cartella";
        case "ko": return "폴더 선택";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "选择文件夹";
            case "CHT": return "選取資料夾";
          }

          break;
      }

      return "Select Folder";
    }

    // dialog title "Select Save Location"
    public static string GetSavePageTitle(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Speicherort auswählen";
        case "fr": return "Sélectionner lieu de sauvegarde";
        case "es": return "Seleccione la ubicación de almacenamiento";
        case "it": return "Selezionare la posizione di salvataggio";
        case "ko": return "저장 위치 선택";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "选择保存位置";
            case "CHT": return "選取儲存位置";
          }

          break;
      }

      return "Select Save Location";
    }

    /// <summary>
    /// Label for the path field; the &amp; before P gives it an access key, which a Windows Forms
    /// label hands on to the next control in tab order.
    /// </summary>
    public static string GetFilePagePath(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Pfad zur Datei:";
        case "fr": return "&Chemin d’accès au fichier :";
        case "es": return "&Ruta de archivo:";
        case "it": return "&Percorso del file:";
        case "ko": return "파일 경로(&P):";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "文件路径(&P):";
            case "CHT": return "檔案路徑(&P):";
          }

          break;
      }

      return "&Path to file:";
    }

    public static string GetFolderPagePath(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Pfad des Ordners:";
        case "fr": return "&Chemin d’accès au dossier :";
        case "es": return "&Ruta de la carpeta:";
        case "it": return "&Percorso cartella:";
        case "ko": return "폴더 경로(&P):";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "文件夹路径(&P):";
            case "CHT": return "資料夾路徑(&P):";
          }

          break;
      }

      return "Folder &path:";
    }

    /// <summary>
    /// Meant for a file dialog Filter, which takes description|pattern pairs; this is a single pair
    /// matching every file.
    /// </summary>
    public static string GetFileFilter(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Alle Dateien (*.*)|*.*";
        case "fr": return "Tous les fichiers (*.*)|*.*";
        case "es": return "Todos los archivos (*.*)|*.*";
        case "it": return "Tutti i file (*.*)|*.*";
        case "ko": return "모든 파일 (*.*)|*.*";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "所有文件 (*.*)|*.*";
            case "CHT": return "所有檔案 (*.*)|*.*";
          }

          break;
      }

      return "All files (*.*)|*.*";
    }

    // dialog title "Running Task"
    public static string GetExecutionPageTitle(CultureInfo culture)
    {
      // Only German, French, Spanish and Italian have texts here and in the methods that follow,
      // so Korean and Chinese cultures get the English default, unlike the button methods above.
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Vorgang wird ausgeführt...";
        case "fr": return "Exécutant la tâche...";
        case "es": return "Ejecutando la tarea...";
        case "it": return "Esecuzione dell'attività in corso...";
        default: return "Running Task...";
      }
    }

    // dialog check label "Repeat task"
    public static string GetExecutionPageRepeat(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Vorgang mit denselben Einstellungen wiederholen";
        case "fr": return "&Répéter la tâche avec les mêmes paramètres";
        case "es": return "&Repetir la tarea con la misma configuración";
        case "it": return "&Ripeti l'attività con le stesse impostazioni";
        default: return "&Repeat task with the same settings";
      }
    }

    // message about canceled task
    public static string GetTaskCanceled(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Der Vorgang wurde vom Benutzer abgebrochen.";
        case "fr": return "La tâche a été annulée par l'utilisateur.";
        case "es": return "El usuario canceló la tarea.";
        case "it": return "Attività annullata dall'utente.";
        default: return "The task was canceled by the user.";
      }
    }

    // dialog title "Create Task Batch File"
    public static string GetBatchPageTitle(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Batchdatei für Vorgang erstellen";
        case "fr": return "Créer fichier de lot de tâches";
        case "es": return "Crear archivo por lotes de tarea";
        case "it": return "Crea file di batch di attività";
        default: return "Create Task Batch File";
      }
    }

    /// <summary>
    /// {0} is a composite-format placeholder, so the text must go through String.Format with one
    /// argument; otherwise the braces show literally.
    /// </summary>
    public static string GetBatchPageMessage(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Der Assistent erzeugt eine Batchdatei, welche {0} mit den aktuell gewählten Einstellungen ausführt.";
        case "fr": return "L'Assistant va créer un fichier de lot, qui exécutera {0} avec vos paramètres actuellement sélectionnés.";
        case "es": return "El asistente creará un archivo por lotes que ejecutará {0} con su configuración actualmente seleccionada.";
        case "it": return "La procedura guidata creerà un file di batch che eseguirà {0} con le impostazioni attualmente selezionate.";
        default: return "The wizard will create a batch file which will run {0} with your currently selected settings.";
      }
    }

    // dialog label "Path to batch file"
    public static string GetBatchPagePath(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Pfad zur Batchdatei:";
        case "fr": return "&Chemin d’accès du fichier de commandes :";
        case "es": return "&Ruta del archivo por lotes:";
        case "it": return "&Percorso del file batch:";
        default: return "&Path to batch file:";
      }
    }

    // dialog check label "Run command silently"
    public static string GetBatchPageSilent(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "&Batchbefehl ohne Benutzeroberfläche ausführen";
        case "fr": return "&Exécuter la commande de lot en mode silencieux";
        case "es": return "&Ejecutar comando por lotes en modo silencioso";
        case "it": return "&Esegui comando batch in modo invisibile all'utente";
        default: return "&Run batch command silently";
      }
    }

    // batch file filter
    public static string GetBatchFileFilter(CultureInfo culture)
    {
      // Two description|pattern pairs: batch files (.bat and .cmd) first, then all files; a file
      // dialog selects the first pair by default.
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Batchdateien (*.bat;*.cmd)|*.bat;*.cmd|Alle Dateien (*.*)|*.*";
        case "fr": return "Fichiers de commandes (*.bat;*.cmd)|*.bat;*.cmd|Tous les fichiers (*.*)|*.*";
        case "es": return "Archivos por lotes (*.bat;*.cmd)|*.bat;*.cmd|Todos los archivos (*.*)|*.*";
        case "it": return "File batch (*.bat;*.cmd)|*.bat;*.cmd|Tutti i file (*.*)|*.*";
        case "ko": return "배치 파일 (*.bat;*.cmd)|*.bat;*.cmd|모든 파일 (*.*)|*.*";
        case "zh":
          switch (culture.ThreeLetterWindowsLanguageName)
          {
            case "CHS": return "批处理文件 (*.bat;*.cmd)|*.bat;*.cmd|所有文件 (*.*)|*.*";
            case "CHT": return "批次檔 (*.bat;*.cmd)|*.bat;*.cmd|所有檔案 (*.*)|*.*";
          }

          break;
      }

      return "Batch files (*.bat;*.cmd)|*.bat;*.cmd|All files (*.*)|*.*";
    }

    // batch file generation, progress message
    public static string GetBatchTaskWorking(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Batchdatei wird erzeugt...";
        case "fr": return "génération du fichier de commandes...";
        case "es": return "generando archivo por lotes...";
        case "it": return "generazione del file batch in corso...";
        default: return "generating batch file...";
      }
    }

    // batch file generation, message on success
    public static string GetBatchTaskSucceeded(CultureInfo culture)
    {
      // CreateTaskBatch puts the batch file path at {0}; the \n places the path on its own line,
      // and the German text adds one more line after it.
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Die erfassten Einstellungen wurden in die Batchdatei\n{0}\ngeschrieben.";
        case "fr": return "Les paramètres enregistrés ont été écrits dans le fichier de commandes\n{0}";
        case "es": return "Las opciones grabadas se han escrito en el archivo por lotes\n{0}";
        case "it": return "Le impostazioni registrate sono state scritte nel file batch\n{0}";
        default: return "The recorded settings were written to batch file\n{0}";
      }
    }

    // batch file generation, message on failure
    public static string GetBatchTaskFailed(CultureInfo culture)
    {
      switch (culture.TwoLetterISOLanguageName)
      {
        case "de": return "Fehler beim Erzeugen der Batchdatei";
        case "fr": return "Erreur lors de la génération du fichier de commandes";
        case "es": return "Error al generar el archivo por lotes";
        case "it": return "Errore durante la generazione del file batch";
        default: return "Error generating batch file";
      }
    }
  }

  // ---------------------------------------------------------------------

  public class WizardTask : ApplicationTask
  {
    /// <summary>
    /// Each option is a single bit, so options combine with |; e.g. Elevated | Repeatable is 2 + 4
    /// = 6, for which IsElevated and IsRepeatable are true and IsExtended is false.
    /// </summary>
    [Flags]
    protected enum Flags
    {
      None = 0,
      Extended = 1 << 0,
      Elevated = 1 << 1,
      Repeatable = 1 << 2,
      InputPath = 1 << 3,
      OutputPath = 1 << 4,
      TaskIsEssential = 1 << 5
    }

    /// <summary>
    /// Assigned only by the constructor that takes an id; the parameterless constructor leaves it
    /// at None, so every Is property below is false.
    /// </summary>
    private readonly Flags _flags;

    protected WizardTask()
    {
    }

    /// <summary>
    /// id and name go to ApplicationTask; the flags are kept here and read through the Is
    /// properties.
    /// </summary>
    protected WizardTask(int id, string name = null, Flags flags = Flags.None)
      : base(id, name)
    {
      _flags = flags;
    }

    /// <summary>
    /// Shared instance built with the parameterless constructor, so its flags are None.
    /// </summary>
    public static WizardTask Undefined = new WizardTask();

    /// <summary>
    /// A task counts as valid exactly when the ID held by ApplicationTask is not zero.
    /// </summary>
    public override bool IsValid => ID != 0;
    /// <summary>
    /// Each property masks out one bit and compares with it, so other set bits do not change the
    /// answer.
    /// </summary>
    public bool IsElevated => (_flags & Flags.Elevated) == Flags.Elevated;
    public bool IsExtended => (_flags & Flags.Extended) == Flags.Extended;
    public bool IsRepeatable => (_flags & Flags.Repeatable) == Flags.Repeatable;
  }

  // ---------------------------------------------------------------------

  public abstract class WizardSettings : TaskAction
  {
    public bool AllowSelect { get; set; } = true;

    /// <summary>
    /// Each concrete settings class supplies the task it configures.
    /// </summary>
    public abstract WizardTask WizardTask { get; set; }

    public string InputPath
    {
      get => _inputPath;
      // Null becomes String.Empty and surrounding whitespace is removed, so after any assignment
      // GetLoadArgument receives a non-null path. The field has no initializer, so until the first
      // assignment the getter returns null.
      set => _inputPath = value?.Trim() ?? String.Empty;
    }

    private string _inputPath;

    public string OutputPath
    {
      get => _outputPath;
      // Same normalization as InputPath; the result feeds GetSaveArgument.
      set => _outputPath = value?.Trim() ?? String.Empty;
    }

    private string _outputPath;

    /// <summary>
    /// The base version reports a failure through NotifyFailure and returns that result; a derived
    /// class overrides it to do the task's work.
    /// </summary>
    public virtual bool RunTask()
    {
      return NotifyFailure("*** Task action not implemented! ***");
    }

    /// <summary>
    /// Completes at once with the same failure result as RunTask; nothing runs asynchronously here.
    /// </summary>
    public virtual Task<bool> RunTaskAsync()
    {
      return Task.FromResult(NotifyFailure("*** Task action not implemented! ***"));
    }

    /// <summary>
    /// Writes one command line to targetFile and reports progress, success or failure through the
    /// Notify methods inherited from TaskAction, returning their result.
    /// </summary>
    public bool CreateTaskBatch(string targetFile, string applicationPath, bool runSilent, bool extendedMode, CultureInfo culture)
    {
      // create batch file

      NotifyAction(Localization.GetBatchTaskWorking(culture), -1);

      // Any exception from opening or writing the file, such as a missing folder or denied access,
      // is caught and turned into the localized failure message; the exception's own details are
      // not passed on.
      try
      {
        // StreamWriter with a path creates the file or overwrites an existing one; the using block
        // disposes it, flushing the text before success is reported.
        using (var writer = new System.IO.StreamWriter(targetFile))
        {
          // The line is built from the quoted application path, a space, the task's command line,
          // and then the ExtendedMode argument appended directly.
          writer.Write(CmdLine.QuoteArgument(applicationPath) + " " + GetCommandLine(runSilent) + CmdLine.CreateArgument("ExtendedMode", extendedMode));
        }

        // The path is inserted at {0} of the localized success text.
        return NotifySuccess(String.Format(Localization.GetBatchTaskSucceeded(culture), targetFile));
      }
      catch (Exception)
      {
        return NotifyFailure(Localization.GetBatchTaskFailed(culture));
      }
    }

    /// <summary>
    /// Gives the same arguments as the batch file, minus the application path and the silent
    /// switch, followed by ExtendedMode.
    /// </summary>
    public string CreateRestartArguments(bool extendedMode)
    {
      return GetRestartCommand() + CmdLine.CreateArgument("ExtendedMode", extendedMode);
    }

    protected virtual string GetCommandLine(bool runSilent)
    {
      // The order is task, silent, load, save; Trim removes leading or trailing whitespace, e.g.
      // when GetTaskArgument returns an empty string.
      var commandLine = new System.Text.StringBuilder(GetTaskArgument());

      commandLine.Append(CmdLine.CreateArgument("silent", runSilent));
      commandLine.Append(GetLoadArgument());
      commandLine.Append(GetSaveArgument());

      return commandLine.ToString().Trim();
    }

    /// <summary>
    /// Same order as GetCommandLine, without the silent argument.
    /// </summary>
    protected virtual string GetRestartCommand()
    {
      var commandLine = new System.Text.StringBuilder(GetTaskArgument());

      commandLine.Append(GetLoadArgument());
      commandLine.Append(GetSaveArgument());

      return commandLine.ToString().Trim();
    }

    /// <summary>
    /// Empty in the base class, so the command line then starts with the silent or load argument;
    /// derived classes override it to name their task.
    /// </summary>
    protected virtual string GetTaskArgument()
    {
      return String.Empty;
    }

    protected virtual string GetLoadArgument()
    {
      // Uses the normalized InputPath, which is passed to CmdLine.CreateArgument even when empty.
      return CmdLine.CreateArgument("Load", InputPath);
    }

    protected virtual string GetSaveArgument()
    {
      // Counterpart of GetLoadArgument, using OutputPath under the name Save.
      return CmdLine.CreateArgument("Save", OutputPath);
    }
  }
}
