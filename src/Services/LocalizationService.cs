/*
 * Holds a fixed table of interface and generated-script text in six language codes and looks up
 * text by key, with fallbacks. At type initialization, BuildStrings turns one row per key into a
 * dictionary per language and stores it in _strings. SetLanguage picks the shared current language
 * from the enabled list, and GetString and Format read through it. GetStringFor and FormatFor take
 * the language as an argument, so callers can get text in another language without changing the
 * shared state.
 */
using System.Collections.Generic;
using System.Linq;
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

public static class LocalizationService
{
    /// <summary>
    /// This code is the fallback in SetLanguage and the second lookup tier in both getters. Its
    /// dictionary should hold every key, because a key missing here is returned as-is rather than
    /// as text.
    /// </summary>
    public const string DefaultLanguage = "en-US";

    /// <summary>
    /// An entry whose flag is false is hidden from EnabledLanguages and rejected by SetLanguage.
    /// Its strings still stay in _strings and can still be reached through GetStringFor. Each code
    /// here needs a matching dictionary in BuildStrings, or lookups for it fall back to en-US text.
    /// </summary>
    public static readonly List<(LanguageInfo Info, bool Enabled)> AllLanguages = new()
    {
        (new LanguageInfo("en-US", "English", true), true),
        (new LanguageInfo("ja-JP", "日本語", true), true),
        (new LanguageInfo("fr-FR", "Français", false), true),
        (new LanguageInfo("es-ES", "Español", false), true),
        (new LanguageInfo("it-IT", "Italiano", false), true),
        (new LanguageInfo("zh-Hans", "简体中文", false), true),
    };

    /// <summary>
    /// Re-evaluated on every enumeration and kept in list order, so it always reflects what
    /// AllLanguages holds at the moment it is read.
    /// </summary>
    public static IEnumerable<LanguageInfo> EnabledLanguages =>
        AllLanguages.Where(l => l.Enabled).Select(l => l.Info);

    /// <summary>
    /// Starts as DefaultLanguage and only SetLanguage writes it, so it always holds an enabled code
    /// or the default. It is static and therefore shared by every caller of GetString and Format.
    /// </summary>
    public static string CurrentLanguage { get; private set; } = DefaultLanguage;

    public static void SetLanguage(string code)
    {
        // Matching uses string equality, which is ordinal and case-sensitive. For example, "ja-JP"
        // is kept, but "ja-jp", "de-DE" or null all become "en-US" without an error.
        CurrentLanguage = EnabledLanguages.Any(l => l.Code == code) ? code : DefaultLanguage;
    }

    /// <summary>
    /// Resolves in three tiers: the current language, then en-US, then the key itself. A missing
    /// translation therefore shows English, and an unknown key shows its own name. A null key makes
    /// Dictionary.TryGetValue throw ArgumentNullException.
    /// </summary>
    public static string GetString(string key)
    {
        // Both lookups must succeed: a known language that lacks this key still drops through to
        // the English tier.
        if (_strings.TryGetValue(CurrentLanguage, out var strings) && strings.TryGetValue(key, out var text))
        {
            return text;
        }

        if (_strings.TryGetValue(DefaultLanguage, out var fallback) && fallback.TryGetValue(key, out var fallbackText))
        {
            return fallbackText;
        }

        // Returning the key keeps the interface readable when a key is misspelled, but it hides
        // the mistake, since no error is raised.
        return key;
    }

    /// <summary>
    /// Same tiers as GetString, but the language is not checked against EnabledLanguages, so a
    /// disabled language's text is still returned. For example, ("Ok", "es-ES") gives "Aceptar",
    /// while ("Ok", "de-DE") falls back to "OK". A null language throws, just as a null key does.
    /// </summary>
    public static string GetStringFor(string key, string language)
    {
        if (_strings.TryGetValue(language, out var strings) && strings.TryGetValue(key, out var text))
        {
            return text;
        }

        if (_strings.TryGetValue(DefaultLanguage, out var fallback) && fallback.TryGetValue(key, out var fallbackText))
        {
            return fallbackText;
        }

        return key;
    }

    /// <summary>
    /// The placeholders in the resolved template must be covered by args, or string.Format throws
    /// FormatException. For example, with en-US current, ("SelectedCount", 3, 10) gives "Selected:
    /// 3 / 10". Numbers and dates in args are formatted with the thread's current culture, not
    /// CurrentLanguage. If the key falls back to itself, the key is used as the format string.
    /// </summary>
    public static string Format(string key, params object[] args) => string.Format(GetString(key), args);

    /// <summary>
    /// Templates may reuse a placeholder. ScriptProviderNotAvailableWarning uses {0} three times
    /// and {1} once, so two arguments are enough for it.
    /// </summary>
    public static string FormatFor(string key, string language, params object[] args) =>
        string.Format(GetStringFor(key, language), args);

    /// <summary>
    /// Builds one dictionary per language code from a single table, so each key's translations sit
    /// side by side. Adding a key means one new row with all six strings. Adding a language means a
    /// new tuple column, a new entry in result and a new assignment in the loop.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> BuildStrings()
    {
        // Columns are positional, so each row must list its strings in exactly this language
        // order. Swapping two strings files each one under the other language without any error.
        // Line breaks can differ by language: the ja-JP ReviewPromptBody contains \n where the
        // English has none.
        var entries = new (string Key, string EnUS, string JaJP, string FrFR, string EsES, string ItIT, string ZhHans)[]
        {
            ("AppTitle", "App-Re Reinstall Assistant", "App-Re 再インストールアシスタント", "App-Re Assistant de réinstallation", "App-Re Asistente de reinstalación", "App-Re Assistente di reinstallazione", "App-Re 重装助手"),
            ("Subtitle", "Detects apps that App-Re can automatically restore (via WinGet, Chocolatey, Scoop, etc.) among your installed apps, and generates a reinstall script.", "インストール済みアプリから、App-Reが自動復元できるもの(WinGet/Chocolatey/Scoopなど)を検出し、再構築用スクリプトを生成します。", "Détecte les applications qu'App-Re peut restaurer automatiquement (via WinGet, Chocolatey, Scoop, etc.) parmi vos applications installées et génère un script de réinstallation.", "Detecta las aplicaciones que App-Re puede restaurar automáticamente (mediante WinGet, Chocolatey, Scoop, etc.) entre las instaladas y genera un script de reinstalación.", "Rileva le app che App-Re può ripristinare automaticamente (tramite WinGet, Chocolatey, Scoop, ecc.) tra quelle installate e genera uno script di reinstallazione.", "从已安装的应用中检测 App-Re 可自动恢复的应用（通过 WinGet、Chocolatey、Scoop 等），并生成重装脚本。"),
            ("FilterPlaceholder", "Filter by app name / Id", "アプリ名 / Id で絞り込み", "Filtrer par nom / Id", "Filtrar por nombre / Id", "Filtra per nome / Id", "按名称 / Id 筛选"),
            ("IncludeMsStore", "Include Microsoft Store apps", "Microsoft Store も含める", "Inclure les applications du Microsoft Store", "Incluir aplicaciones de Microsoft Store", "Includi le app di Microsoft Store", "包含 Microsoft Store 应用"),
            ("Rescan", "Rescan", "再スキャン", "Analyser à nouveau", "Volver a escanear", "Rianalizza", "重新扫描"),
            ("SelectAll", "Select All", "全選択", "Tout sélectionner", "Seleccionar todo", "Seleziona tutto", "全选"),
            ("SelectNone", "Select None", "全解除", "Tout désélectionner", "Deseleccionar todo", "Deseleziona tutto", "全部取消"),
            ("Generate", "Generate Script", "スクリプト生成", "Générer le script", "Generar script", "Genera script", "生成脚本"),
            ("Settings", "Settings", "設定", "Paramètres", "Configuración", "Impostazioni", "设置"),
            ("ReviewPromptTitle", "Has App-Re been helpful?", "App-Reはお役に立てましたか？", "App-Re vous a-t-il été utile ?", "¿App-Re le ha sido útil?", "App-Re ti è stato utile?", "App-Re 对您有帮助吗？"),
            ("ReviewPromptBody", "If so, please consider rating it in the Microsoft Store. Your feedback helps us improve.", "よろしければ、Microsoft Storeで評価をお願いします。\n今後の改善の参考にします。", "Si oui, veuillez envisager de l'évaluer dans le Microsoft Store. Vos commentaires nous aident à nous améliorer.", "Si es así, considere calificarla en Microsoft Store. Sus comentarios nos ayudan a mejorar.", "Se sì, considera di valutarla nel Microsoft Store. Il tuo feedback ci aiuta a migliorare.", "如果您觉得有帮助，欢迎在 Microsoft Store 中评分。您的反馈将帮助我们改进。"),
            ("ReviewPromptNeverAsk", "Don't show again", "今後表示しない", "Ne plus afficher", "No volver a mostrar", "Non mostrare più", "不再显示"),
            ("ReviewPromptSnooze", "Not now", "今はしない", "Pas maintenant", "Ahora no", "Non ora", "暂不评价"),
            ("ReviewPromptReviewNow", "Rate App-Re", "評価する", "Évaluer App-Re", "Calificar App-Re", "Valuta App-Re", "评价 App-Re"),
            ("ReviewPromptOpenStoreFailed", "Couldn't open the Microsoft Store rating page.", "Microsoft Storeの評価画面を開けませんでした。", "Impossible d'ouvrir la page d'évaluation du Microsoft Store.", "No se pudo abrir la página de calificación de Microsoft Store.", "Impossibile aprire la pagina di valutazione di Microsoft Store.", "无法打开 Microsoft Store 评分页面。"),
            ("ReviewPromptBodyVector", "If so, please consider rating it on Vector. Your feedback helps us improve.", "よろしければ、Vectorで評価をお願いします。\n今後の改善の参考にします。", "Si oui, veuillez envisager de l'évaluer sur Vector. Vos commentaires nous aident à nous améliorer.", "Si es así, considere calificarla en Vector. Sus comentarios nos ayudan a mejorar.", "Se sì, considera di valutarla su Vector. Il tuo feedback ci aiuta a migliorare.", "如果您觉得有帮助，欢迎在 Vector 中评分。您的反馈将帮助我们改进。"),
            ("ReviewPromptOpenVectorFailed", "Couldn't open the Vector rating page.", "Vectorの評価画面を開けませんでした。", "Impossible d'ouvrir la page d'évaluation de Vector.", "No se pudo abrir la página de calificación de Vector.", "Impossibile aprire la pagina di valutazione di Vector.", "无法打开 Vector 评分页面。"),
            ("FormatBoth", "PS1 + BAT", "PS1 + BAT", "PS1 + BAT", "PS1 + BAT", "PS1 + BAT", "PS1 + BAT"),
            ("FormatPs1Only", "PS1 only", "PS1のみ", "PS1 uniquement", "Solo PS1", "Solo PS1", "仅 PS1"),
            ("FormatBatOnly", "BAT only", "BATのみ", "BAT uniquement", "Solo BAT", "Solo BAT", "仅 BAT"),
            ("Scanning", "Scanning installed apps...", "インストール済みアプリを取得しています...", "Analyse des applications installées...", "Buscando aplicaciones instaladas...", "Ricerca delle app installate...", "正在扫描已安装的应用..."),
            ("WingetNotFound", "winget was not found. Please install App Installer.", "winget が見つかりません。App Installer をインストールしてください。", "winget est introuvable. Veuillez installer App Installer.", "No se encontró winget. Instale App Installer.", "winget non trovato. Installa App Installer.", "未找到 winget，请安装 App Installer。"),
            ("ErrorOccurred", "An error occurred: {0}", "エラーが発生しました: {0}", "Une erreur s'est produite : {0}", "Se produjo un error: {0}", "Si è verificato un errore: {0}", "发生错误：{0}"),
            ("NoAppsSelected", "No apps selected.", "アプリが選択されていません。", "Aucune application sélectionnée.", "No hay aplicaciones seleccionadas.", "Nessuna app selezionata.", "未选择任何应用。"),
            ("Ps1FileType", "PowerShell Script", "PowerShell スクリプト", "Script PowerShell", "Script de PowerShell", "Script PowerShell", "PowerShell 脚本"),
            ("BatFileType", "Batch File", "バッチファイル", "Fichier de commandes", "Archivo por lotes", "File batch", "批处理文件"),
            ("ScanResultCount", "Detected {0} app(s) that can be automatically restored.", "自動復元可能なアプリ: {0} 件検出しました。", "{0} application(s) pouvant être restaurée(s) automatiquement détectée(s).", "Se detectaron {0} aplicación(es) que se pueden restaurar automáticamente.", "Rilevate {0} app ripristinabili automaticamente.", "检测到 {0} 个可自动恢复的应用。"),
            ("SelectedCount", "Selected: {0} / {1}", "選択中: {0} / {1}", "Sélectionné(s) : {0} / {1}", "Seleccionado(s): {0} / {1}", "Selezionati: {0} / {1}", "已选择：{0} / {1}"),
            ("SavedMessage", "Saved: {0} (Location: {1}, {2} app(s))", "保存しました: {0}（保存先: {1}、対象 {2} 件）", "Enregistré : {0} (Emplacement : {1}, {2} application(s))", "Guardado: {0} (Ubicación: {1}, {2} aplicación(es))", "Salvato: {0} (Posizione: {1}, {2} app)", "已保存：{0}（位置：{1}，{2} 个应用）"),
            ("SelectLanguageTitle", "Select Language", "言語を選択してください", "Choisir la langue", "Seleccionar idioma", "Seleziona la lingua", "选择语言"),
            ("SelectLanguageBody", "Please select the display language. You can change it later from Settings.", "表示言語を選択してください。あとから設定で変更できます。", "Veuillez choisir la langue d'affichage. Vous pourrez la modifier plus tard dans les paramètres.", "Seleccione el idioma de visualización. Puede cambiarlo más tarde en Configuración.", "Seleziona la lingua di visualizzazione. Potrai cambiarla in seguito dalle impostazioni.", "请选择显示语言。之后可以在设置中更改。"),
            ("Ok", "OK", "OK", "OK", "Aceptar", "OK", "确定"),
            ("RestorableAppsHeader", "Apps App-Re can automatically restore", "App-Re で自動復元可能なアプリ", "Applications qu'App-Re peut restaurer automatiquement", "Aplicaciones que App-Re puede restaurar automáticamente", "App che App-Re può ripristinare automaticamente", "App-Re 可自动恢复的应用"),
            ("NoProviderAppsHeader", "{0} detected app(s) with no automatic restore method found", "自動復元方法が見つからない検出済みアプリ {0}件", "{0} application(s) détectée(s) sans méthode de restauration automatique", "{0} aplicación(es) detectada(s) sin método de restauración automática", "{0} app rilevate senza un metodo di ripristino automatico", "检测到 {0} 个未找到自动恢复方式的应用"),
            ("ScriptProviderNotAvailableWarning", "{0} was not found. {1} app(s) that require {0} will be skipped. Please install {0} first, then run this script again.", "{0} が見つかりません。{0} を使うアプリ {1} 件はスキップされます。先に {0} をインストールしてから、このスクリプトを再実行してください。", "{0} est introuvable. {1} application(s) nécessitant {0} seront ignorée(s). Veuillez installer {0}, puis relancez ce script.", "No se encontró {0}. Se omitirán {1} aplicación(es) que requieren {0}. Instale {0} primero y vuelva a ejecutar este script.", "{0} non trovato. {1} app che richiedono {0} verranno ignorate. Installa prima {0}, poi riesegui questo script.", "未找到 {0}。需要 {0} 的 {1} 个应用将被跳过。请先安装 {0}，然后重新运行此脚本。"),
            ("ScriptProviderNotAvailableInline", "{0} not found, skipping", "{0} が見つからないためスキップ", "{0} introuvable, ignoré", "{0} no encontrado, omitido", "{0} non trovato, ignorato", "未找到 {0}，已跳过"),
            ("ScriptProviderBootstrapping", "{0} was not found. Attempting automatic setup...", "{0} が見つかりません。自動セットアップを試みます...", "{0} est introuvable. Tentative d'installation automatique...", "No se encontró {0}. Intentando la instalación automática...", "{0} non trovato. Tentativo di installazione automatica...", "未找到 {0}。正在尝试自动安装..."),
            ("ScriptProviderBootstrapFailed", "Automatic setup of {0} failed", "{0} の自動セットアップに失敗しました", "L'installation automatique de {0} a échoué", "La instalación automática de {0} falló", "L'installazione automatica di {0} non è riuscita", "{0} 的自动安装失败"),
            ("ScriptProviderBrokenInstall", "{0} installation folder was found at {1}, but the executable is missing (the installation may be incomplete or corrupted). Please check or remove this folder manually, then run this script again.", "{0}のインストールフォルダ({1})は見つかりましたが、実行ファイルが存在しません(インストールが不完全か壊れている可能性があります)。手動で確認・削除してから、このスクリプトを再実行してください。", "Le dossier d'installation de {0} a été trouvé ({1}), mais l'exécutable est manquant (l'installation est peut-être incomplète ou corrompue). Vérifiez ou supprimez ce dossier manuellement, puis relancez ce script.", "Se encontró la carpeta de instalación de {0} ({1}), pero falta el ejecutable (la instalación puede estar incompleta o dañada). Revise o elimine esta carpeta manualmente y vuelva a ejecutar este script.", "È stata trovata la cartella di installazione di {0} ({1}), ma manca l'eseguibile (l'installazione potrebbe essere incompleta o danneggiata). Controlla o rimuovi manualmente questa cartella, quindi riesegui questo script.", "找到了 {0} 的安装文件夹({1})，但缺少可执行文件(安装可能不完整或已损坏)。请手动检查或删除该文件夹，然后重新运行此脚本。"),
            ("ScriptElevationRequired", "Administrator privileges are required to set up {0}. Restarting this script as Administrator via UAC...", "{0}の準備には管理者権限が必要です。UAC(ユーザーアカウント制御)を使って、このスクリプトを管理者として再起動します...", "Des privilèges administrateur sont requis pour configurer {0}. Redémarrage de ce script en tant qu'administrateur via l'UAC...", "Se requieren privilegios de administrador para configurar {0}. Reiniciando este script como administrador mediante UAC...", "Sono necessari privilegi di amministratore per configurare {0}. Riavvio di questo script come amministratore tramite UAC...", "设置 {0} 需要管理员权限。正在通过 UAC 以管理员身份重新启动此脚本..."),
            ("ScriptElevationFailed", "Could not obtain administrator privileges, so {0} could not be set up. Other restore methods will continue.", "管理者権限を取得できなかったため、{0}の準備を実行できません。他の復元方法は続行します。", "Impossible d'obtenir les privilèges administrateur, donc {0} n'a pas pu être configuré. Les autres méthodes de restauration continueront.", "No se pudieron obtener privilegios de administrador, por lo que no se pudo configurar {0}. Los demás métodos de restauración continuarán.", "Non è stato possibile ottenere i privilegi di amministratore, quindi non è stato possibile configurare {0}. Gli altri metodi di ripristino continueranno.", "无法获取管理员权限，因此无法设置 {0}。其他恢复方式将继续。"),
            ("ScriptHeaderTitle", "Reinstall script for environment rebuild (App-Re)", "環境再構築用 App-Re インストールスクリプト", "Script de réinstallation pour la reconstruction de l'environnement (App-Re)", "Script de reinstalación para reconstruir el entorno (App-Re)", "Script di reinstallazione per la ricostruzione dell'ambiente (App-Re)", "用于环境重建的 App-Re 安装脚本"),
            ("ScriptStandaloneNote", "Standalone version: does not depend on the .ps1 file", "独立実行版: .ps1 には依存しません", "Version autonome : ne dépend pas du fichier .ps1", "Versión independiente: no depende del archivo .ps1", "Versione autonoma: non dipende dal file .ps1", "独立版本：不依赖 .ps1 文件"),
            ("ScriptGeneratedAt", "Generated: {0}", "生成日時: {0}", "Généré le : {0}", "Generado: {0}", "Generato: {0}", "生成时间：{0}"),
            ("ScriptTargetCount", "Target app count: {0}", "対象アプリ数: {0}", "Nombre d'applications cibles : {0}", "Número de aplicaciones objetivo: {0}", "Numero di app di destinazione: {0}", "目标应用数量：{0}"),
            ("ScriptUsageHeader", "Usage:", "使い方:", "Utilisation :", "Uso:", "Utilizzo:", "使用方法："),
            ("ScriptUsagePs1", "Open PowerShell and run the command below.", "PowerShell を開き、以下を実行してください。", "Ouvrez PowerShell et exécutez la commande ci-dessous.", "Abra PowerShell y ejecute el siguiente comando.", "Apri PowerShell ed esegui il comando seguente.", "打开 PowerShell，并运行以下命令。"),
            ("ScriptUsageCopyLine", "Each app's steps are marked with BEGIN/END APP BLOCK comments so you can see where it starts and ends, but the blocks rely on shared variables and setup earlier in the script, so copying just one block out will not run on its own — run the whole script instead.", "各アプリの処理は BEGIN/END の境界コメントで区切られており、処理範囲がひと目で分かります。ただし共通の変数やここまでの準備処理に依存しているため、その部分だけを取り出して単体で実行することはできません。実行するときはスクリプト全体を実行してください。", "Le traitement de chaque application est délimité par des commentaires BEGIN/END APP BLOCK, ce qui permet de voir clairement où il commence et se termine. Ces blocs dépendent toutefois de variables et d'une préparation communes définies plus haut dans le script ; vous ne pouvez donc pas extraire un seul bloc et l'exécuter isolément. Exécutez le script dans son intégralité.", "El procesamiento de cada aplicación está delimitado por comentarios BEGIN/END APP BLOCK, para que se vea claramente dónde empieza y termina. Sin embargo, estos bloques dependen de variables y una preparación comunes definidas antes en el script, por lo que no se puede extraer un solo bloque y ejecutarlo de forma aislada. Ejecute el script completo.", "L'elaborazione di ciascuna app è delimitata da commenti BEGIN/END APP BLOCK, così puoi vedere chiaramente dove inizia e finisce. Questi blocchi dipendono però da variabili e preparazioni comuni definite in precedenza nello script, quindi non è possibile estrarre un singolo blocco ed eseguirlo da solo. Esegui l'intero script.", "每个应用的处理都用 BEGIN/END APP BLOCK 注释标出，便于清楚看到起止范围。不过这些代码块依赖脚本前面定义的共享变量和准备步骤，因此无法单独提取某一块来运行，请运行整个脚本。"),
            ("ScriptInstalling", "[{0}/{1}] Installing: {2}", "[{0}/{1}] インストール中: {2}", "[{0}/{1}] Installation : {2}", "[{0}/{1}] Instalando: {2}", "[{0}/{1}] Installazione: {2}", "[{0}/{1}] 正在安装：{2}"),
            ("ScriptAlreadyInstalledInline", "already installed, skipping", "既にインストール済みのためスキップ", "déjà installé, ignoré", "ya estaba instalado, se omite", "già installato, ignorato", "已安装，跳过"),
            ("ScriptFailedInline", "failed", "失敗", "échec", "falló", "non riuscito", "失败"),
            ("ScriptCompleted", "===== Completed =====", "===== 完了 =====", "===== Terminé =====", "===== Completado =====", "===== Completato =====", "===== 完成 ====="),
            ("ScriptNewInstallSuccess", "New installs succeeded: {0} / {1}", "新規インストール成功: {0} / {1}", "Nouvelles installations réussies : {0} / {1}", "Nuevas instalaciones correctas: {0} / {1}", "Nuove installazioni riuscite: {0} / {1}", "新安装成功：{0} / {1}"),
            ("ScriptAlreadyInstalledCount", "Already installed (skipped): {0} / {1}", "既にインストール済み(スキップ): {0} / {1}", "Déjà installées (ignorées) : {0} / {1}", "Ya instaladas (omitidas): {0} / {1}", "Già installate (ignorate): {0} / {1}", "已安装（已跳过）：{0} / {1}"),
            ("ScriptFailedCount", "Failed: {0} / {1}", "失敗: {0} / {1}", "Échecs : {0} / {1}", "Fallidas: {0} / {1}", "Non riuscite: {0} / {1}", "失败：{0} / {1}"),
            ("ScriptFailedApps", "Failed apps:", "失敗したアプリ:", "Applications en échec :", "Aplicaciones fallidas:", "App non riuscite:", "失败的应用："),
            ("ScriptAlreadyInstalledApps", "Already installed apps:", "既にインストール済みだったアプリ:", "Applications déjà installées :", "Aplicaciones ya instaladas:", "App già installate:", "已安装的应用："),
            ("ScriptPressEnterToExit", "Press Enter to close this window.", "Enterキーを押すとこのウィンドウを閉じます。", "Appuyez sur Entrée pour fermer cette fenêtre.", "Presione Entrar para cerrar esta ventana.", "Premi Invio per chiudere questa finestra.", "按 Enter 键关闭此窗口。"),
            ("UninstallScriptHeaderTitle", "Uninstall script (App-Re)", "アンインストールスクリプト (App-Re)", "Script de désinstallation (App-Re)", "Script de desinstalación (App-Re)", "Script di disinstallazione (App-Re)", "卸载脚本 (App-Re)"),
            ("UninstallScriptUninstalling", "[{0}/{1}] Uninstalling: {2} ({3})", "[{0}/{1}] アンインストール中: {2} ({3})", "[{0}/{1}] Désinstallation : {2} ({3})", "[{0}/{1}] Desinstalando: {2} ({3})", "[{0}/{1}] Disinstallazione: {2} ({3})", "[{0}/{1}] 正在卸载：{2} ({3})"),
            ("UninstallScriptSkippedProviderMissing", "[{0}/{1}] SKIPPED: {2} not found - {3}", "[{0}/{1}] スキップ: {2} が見つかりません - {3}", "[{0}/{1}] IGNORÉ : {2} introuvable - {3}", "[{0}/{1}] OMITIDO: no se encontró {2} - {3}", "[{0}/{1}] IGNORATO: {2} non trovato - {3}", "[{0}/{1}] 已跳过：未找到 {2} - {3}"),
            ("UninstallScriptOk", "OK", "OK", "OK", "OK", "OK", "成功"),
            ("UninstallScriptFailedLabel", "FAILED", "失敗", "ÉCHEC", "FALLÓ", "NON RIUSCITO", "失败"),
            ("UninstallScriptFinishedHeader", "===== Finished =====", "===== 完了 =====", "===== Terminé =====", "===== Completado =====", "===== Completato =====", "===== 完成 ====="),
            ("UninstallScriptUninstalledCount", "Uninstalled: {0} / {1}", "アンインストール成功: {0} / {1}", "Désinstallées : {0} / {1}", "Desinstaladas: {0} / {1}", "Disinstallate: {0} / {1}", "已卸载：{0} / {1}"),
            ("UninstallScriptSkippedCount", "Skipped: {0} / {1}", "スキップ: {0} / {1}", "Ignorées : {0} / {1}", "Omitidas: {0} / {1}", "Ignorate: {0} / {1}", "已跳过：{0} / {1}"),
            ("UninstallScriptFailedCount", "Failed: {0} / {1}", "失敗: {0} / {1}", "Échecs : {0} / {1}", "Fallidas: {0} / {1}", "Non riuscite: {0} / {1}", "失败：{0} / {1}"),
            ("UninstallScriptSkippedAppsLabel", "Skipped apps:", "スキップしたアプリ:", "Applications ignorées :", "Aplicaciones omitidas:", "App ignorate:", "已跳过的应用："),
        };

        // Every language dictionary is created up front, because the loop writes through
        // result[code] directly and an absent code would throw KeyNotFoundException.
        var result = new Dictionary<string, Dictionary<string, string>>
        {
            [DefaultLanguage] = new(),
            ["ja-JP"] = new(),
            ["fr-FR"] = new(),
            ["es-ES"] = new(),
            ["it-IT"] = new(),
            ["zh-Hans"] = new(),
        };

        // Each row fills the same key in all six dictionaries, so every language ends up with the
        // same key set as en-US.
        foreach (var entry in entries)
        {
            // The indexer assignment overwrites instead of throwing, so a duplicated key silently
            // keeps the values from its last row.
            result[DefaultLanguage][entry.Key] = entry.EnUS;
            result["ja-JP"][entry.Key] = entry.JaJP;
            result["fr-FR"][entry.Key] = entry.FrFR;
            result["es-ES"][entry.Key] = entry.EsES;
            result["it-IT"][entry.Key] = entry.ItIT;
            result["zh-Hans"][entry.Key] = entry.ZhHans;
        }

        return result;
    }

    /// <summary>
    /// Static fields are initialized in textual order, so this runs after AllLanguages and
    /// CurrentLanguage. BuildStrings reads only the constant DefaultLanguage, so the order does not
    /// matter now. A static field declared after this line would still hold its default value if
    /// BuildStrings read it.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> _strings = BuildStrings();
}
