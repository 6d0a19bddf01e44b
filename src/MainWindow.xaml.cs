/*
 * Scans installed apps through winget and the Chocolatey and Scoop providers, lets the user filter
 * and tick them, and writes a PowerShell script, a batch script or both that reinstall the ticked
 * apps. The constructor sets the language and loads the saved review-prompt state, and the
 * RootGrid Loaded handler runs the first scan. `_restorableApps` is the master list,
 * `DisplayedApps` is its filtered and sorted view, and `NoProviderApps` holds unsupported apps
 * that no provider covers. A hand-built splitter resizes grid row 4, which holds the
 * unsupported-apps pane, and the feedback and review-prompt flows show dialogs or a card and save
 * their outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI;
using Microsoft.UI.Input;
using WinRT;
using Windows.Storage.Pickers;
using Window = Microsoft.UI.Xaml.Window;
using WingetReinstallTool.Models;
using WingetReinstallTool.Services;
namespace WingetReinstallTool;
public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Feedback dialog texts keyed by language code, then by text key; the outer codes are compared
    /// with LocalizationService.CurrentLanguage. The en-US map is the fallback and has to hold
    /// every key, because FeedbackText indexes it directly.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string,string>> FeedbackStrings = new()
    {
        ["en-US"] = new(){["Problem"]="Problem",["Suggestion"]="Suggestion",["Other"]="Other",["Placeholder"]="Tell us what happened or what you would like improved.",["Type"]="Type",["Message"]="Message",["Privacy"]="Please do not include personal information or contact details. Individual replies are not currently available.",["Title"]="Feedback",["Send"]="Send",["Cancel"]="Cancel",["Required"]="Please enter a message.",["Sent"]="Sent. Thank you for your feedback!",["SendFailed"]="Could not send feedback. Check your connection and try again later.",["SentTitle"]="Feedback sent"},
        ["ja-JP"] = new(){["Problem"]="不具合",["Suggestion"]="機能提案",["Other"]="その他",["Placeholder"]="気づいたことや改善してほしいことを入力してください。",["Type"]="種類",["Message"]="内容",["Privacy"]="個人情報・連絡先は入力しないでください。現在、個別返信には対応していません。",["Title"]="フィードバック",["Send"]="送信",["Cancel"]="キャンセル",["Required"]="内容を入力してください。",["Sent"]="送信しました。フィードバックありがとうございます！",["SendFailed"]="送信できませんでした。ネットワーク接続を確認して、あとでもう一度お試しください。",["SentTitle"]="送信完了"},
        ["fr-FR"] = new(){["Problem"]="Problème",["Suggestion"]="Suggestion",["Other"]="Autre",["Placeholder"]="Décrivez ce qui s'est passé ou ce que vous aimeriez améliorer.",["Type"]="Type",["Message"]="Message",["Privacy"]="N'incluez pas d'informations personnelles ni de coordonnées. Les réponses individuelles ne sont pas disponibles actuellement.",["Title"]="Commentaires",["Send"]="Envoyer",["Cancel"]="Annuler",["Required"]="Veuillez saisir un message.",["Sent"]="Envoyé. Merci pour vos commentaires !",["SendFailed"]="Impossible d'envoyer vos commentaires. Vérifiez votre connexion et réessayez plus tard.",["SentTitle"]="Commentaires envoyés"},
        ["es-ES"] = new(){["Problem"]="Problema",["Suggestion"]="Sugerencia",["Other"]="Otro",["Placeholder"]="Cuéntenos qué ocurrió o qué le gustaría mejorar.",["Type"]="Tipo",["Message"]="Mensaje",["Privacy"]="No incluya información personal ni datos de contacto. Actualmente no ofrecemos respuestas individuales.",["Title"]="Comentarios",["Send"]="Enviar",["Cancel"]="Cancelar",["Required"]="Escriba un mensaje.",["Sent"]="Enviado. ¡Gracias por sus comentarios!",["SendFailed"]="No se pudieron enviar los comentarios. Compruebe su conexión e inténtelo de nuevo más tarde.",["SentTitle"]="Comentarios enviados"},
        ["it-IT"] = new(){["Problem"]="Problema",["Suggestion"]="Suggerimento",["Other"]="Altro",["Placeholder"]="Descrivi cosa è successo o cosa vorresti migliorare.",["Type"]="Tipo",["Message"]="Messaggio",["Privacy"]="Non inserire informazioni personali o recapiti. Al momento non sono disponibili risposte individuali.",["Title"]="Feedback",["Send"]="Invia",["Cancel"]="Annulla",["Required"]="Inserisci un messaggio.",["Sent"]="Inviato. Grazie per il feedback!",["SendFailed"]="Impossibile inviare il feedback. Controlla la connessione e riprova più tardi.",["SentTitle"]="Feedback inviato"},
        ["zh-Hans"] = new(){["Problem"]="问题",["Suggestion"]="功能建议",["Other"]="其他",["Placeholder"]="请告诉我们遇到的问题或希望改进的内容。",["Type"]="类型",["Message"]="内容",["Privacy"]="请勿填写个人信息或联系方式。目前暂不提供单独回复。",["Title"]="反馈",["Send"]="发送",["Cancel"]="取消",["Required"]="请输入内容。",["Sent"]="已发送。感谢您的反馈！",["SendFailed"]="无法发送反馈。请检查网络连接后稍后重试。",["SentTitle"]="反馈已发送"},
    };
    /// <summary>
    /// Falls back twice: an unknown current language uses the en-US map, and a key missing from
    /// that language's map uses the en-US entry. For example, with "de-DE" current, "Send" resolves
    /// to the English text. A key missing from en-US as well throws KeyNotFoundException.
    /// </summary>
    private string FeedbackText(string key) { string lang = LocalizationService.CurrentLanguage; var map = FeedbackStrings.TryGetValue(lang, out var value) ? value : FeedbackStrings["en-US"]; return map.TryGetValue(key, out var text) ? text : FeedbackStrings["en-US"][key]; }
    private async void FeedbackButton_Click(object sender, RoutedEventArgs e)
    {
        // The flag and the disabled button stop a second click from building another dialog while
        // this one is still being awaited.
        if (_isFeedbackDialogOpen)
        {
            return;
        }

        _isFeedbackDialogOpen = true;
        FeedbackButton.IsEnabled = false;
        try
        {
            // Each ComboBoxItem shows translated text, but its Tag carries the fixed type string
            // that is sent, whatever the UI language.
            var typeComboBox = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            typeComboBox.Items.Add(new ComboBoxItem { Content = FeedbackText("Problem"), Tag = "problem" });
            typeComboBox.Items.Add(new ComboBoxItem { Content = FeedbackText("Suggestion"), Tag = "suggestion" });
            typeComboBox.Items.Add(new ComboBoxItem { Content = FeedbackText("Other"), Tag = "other" });
            // The first item is selected only once the items exist, so Send always finds a selection.
            typeComboBox.SelectedIndex = 0;
            var messageBox = new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                MinHeight = 150,
                MaxHeight = 300,
                MaxLength = 5000,
                PlaceholderText = FeedbackText("Placeholder")
            };
            var panel = new StackPanel { Spacing = 10 };
            panel.Children.Add(new TextBlock { Text = FeedbackText("Type"), FontWeight = FontWeights.SemiBold });
            panel.Children.Add(typeComboBox);
            panel.Children.Add(new TextBlock { Text = FeedbackText("Message"), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 0) });
            panel.Children.Add(messageBox);
            panel.Children.Add(new TextBlock { Text = FeedbackText("Privacy"), TextWrapping = TextWrapping.Wrap, Opacity = 0.7, FontSize = 12 });

            var dialog = new ContentDialog
            {
                Title = FeedbackText("Title"),
                Content = panel,
                PrimaryButtonText = FeedbackText("Send"),
                CloseButtonText = FeedbackText("Cancel"),
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = RootGrid.XamlRoot
            };
            // Cancel, or any other way of closing that is not Send, ends here without sending; the
            // finally block still re-enables the button.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            {
                return;
            }

            // Trimming makes a message of only spaces or newlines count as empty. MaxLength on the
            // TextBox already limits input to 5000 characters.
            var message = messageBox.Text.Trim();
            if (message.Length == 0)
            {
                // The dialog has already closed at this point, so the empty-message notice opens
                // as a separate result dialog and the user must click Feedback again.
                await ShowFeedbackResultAsync(FeedbackText("Required"), false);
                return;
            }
            // If the Tag is not a string the type falls back to "other".
            var type = ((ComboBoxItem)typeComboBox.SelectedItem).Tag as string ?? "other";
            // Every exception from sending is caught and turned into the same failure notice, so
            // nothing escapes this async void handler.
            try
            {
                await FeedbackService.SendAsync(type, message);
                await ShowFeedbackResultAsync(FeedbackText("Sent"), true);
            }
            catch
            {
                await ShowFeedbackResultAsync(FeedbackText("SendFailed"), false);
            }
        }
        finally
        {
            // Runs on every exit path, early returns included, so the button cannot stay disabled.
            _isFeedbackDialogOpen = false;
            FeedbackButton.IsEnabled = true;
        }
    }
    /// <summary>
    /// Success uses the SentTitle heading, while the failure and empty-message notices reuse the
    /// plain feedback title. The close button text is the literal "OK" in every language.
    /// </summary>
    private async Task ShowFeedbackResultAsync(string message, bool isSuccess)
    {
        var dialog = new ContentDialog
        {
            Title = isSuccess ? FeedbackText("SentTitle") : FeedbackText("Title"),
            Content = message,
            CloseButtonText = "OK",
            XamlRoot = RootGrid.XamlRoot
        };
        await dialog.ShowAsync();
    }

    public string DisplayVersion
    {
        get
        {
            var version = typeof(MainWindow).Assembly.GetName().Version;
            if (version is null)
            {
                return string.Empty;
            }

            return version.Build >= 0
                ? $"v{version.Major}.{version.Minor}.{version.Build}"
                : $"v{version.Major}.{version.Minor}";
        }
    }


    private readonly WingetService _wingetService = new();
    /// <summary>
    /// Providers are queried in list order, and their packages are appended after winget's
    /// compatible apps.
    /// </summary>
    private readonly List<IPackageProviderService> _providers = new()
    {
        new ChocolateyService(),
        new ScoopService()
    };

    /// <summary>
    /// Replaced with a new list on each scan or scan failure. Selection lives on each AppInfo's
    /// IsSelected, so refiltering never loses ticks.
    /// </summary>
    private List<AppInfo> _restorableApps = new();
    /// <summary>
    /// Winget's unsupported apps minus any whose name matches a restorable app; NoProviderApps
    /// mirrors it for binding.
    /// </summary>
    private List<AppInfo> _noProviderApps = new();
    private readonly ReviewPromptStore _reviewPromptStore = new();
    private ReviewPromptState _reviewPromptState = new();
    /// <summary>
    /// Resolved once, when the window is constructed, from whether the app was installed through
    /// the Microsoft Store. It picks both the card's body text and the link opened.
    /// </summary>
    private readonly ReviewDestination _reviewDestination = ReviewDestinationResolver.Resolve(
        StoreInstallationDetector.IsMicrosoftStoreInstall());
    private bool _isFeedbackDialogOpen;
    /// <summary>
    /// True only when no language was saved, which makes the Loaded handler show the bilingual
    /// language dialog before the first scan.
    /// </summary>
    private bool _isFirstRun;

    public ObservableCollection<AppInfo> DisplayedApps { get; } = new();

    public ObservableCollection<AppInfo> NoProviderApps { get; } = new();

    /// <summary>
    /// Drag state: the pointer Y and the row 4 height captured at press. Each move is measured
    /// against these starting values, not against the previous move.
    /// </summary>
    private bool _isDraggingSplitter;
    private double _dragStartPointerY;
    private double _dragStartLowerHeight;

    /// <summary>
    /// Heights in pixels for grid row 4: the height set when the pane expands, and the limits a
    /// drag is clamped to.
    /// </summary>
    private const double UnsupportedPaneDefaultHeight = 220;
    private const double UnsupportedPaneMinHeight = 80;
    private const double UnsupportedPaneMaxHeight = 520;

    /// <summary>
    /// The language has to be set before ApplyLocalization fills the texts. Dialogs and the scan
    /// wait for RootGrid Loaded because ContentDialog needs RootGrid.XamlRoot.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        SetWindowIcon();
        var saved = SettingsService.LoadLanguage();
        _isFirstRun = saved is null;
        LocalizationService.SetLanguage(saved ?? DetectSystemLanguage());
        _reviewPromptState = _reviewPromptStore.Load();
        ApplyLocalization();
        RootGrid.Loaded += RootGrid_Loaded;
    }

    /// <summary>
    /// Any failure, such as a missing handle or AppWindow, is swallowed. The window then keeps its
    /// default icon, as it also does when the .ico file is absent.
    /// </summary>
    private void SetWindowIcon()
    {
        try
        {
            var id = Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(this));
            var appWindow = AppWindow.GetFromWindowId(id);
            var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");
            if (File.Exists(iconPath))
            {
                appWindow.SetIcon(iconPath);
            }
        }
        catch { }
    }

    /// <summary>
    /// Looks for an exact culture-name match first, then for the first enabled language whose code
    /// starts with the two-letter ISO name. For example, "fr-CA" has no exact match, so "fr"
    /// matches "fr-FR" if that language is enabled. Without any match it returns "en-US".
    /// </summary>
    private static string DetectSystemLanguage()
    {
        var current = System.Globalization.CultureInfo.CurrentUICulture;
        var exact = LocalizationService.EnabledLanguages.FirstOrDefault(l => l.Code == current.Name);
        if (exact is not null)
        {
            return exact.Code;
        }

        var lang = current.TwoLetterISOLanguageName;
        var match = LocalizationService.EnabledLanguages.FirstOrDefault(l => l.Code.StartsWith(lang, StringComparison.OrdinalIgnoreCase));
        return match?.Code ?? "en-US";
    }

    private async void RootGrid_Loaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing first makes the dialog and the scan run only once, even if Loaded fires
        // again.
        RootGrid.Loaded -= RootGrid_Loaded;
        if (_isFirstRun)
        {
            await ShowLanguageDialogAsync(true);
        }

        await ScanAsync();
        // Checked after the scan, so the card appears over a filled list.
        ShowReviewPromptIfEligible();
    }

    private async void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        await ShowLanguageDialogAsync(false);
    }

    /// <summary>
    /// The first-run title, body and button are fixed bilingual English and Japanese strings,
    /// because no language has been chosen yet.
    /// </summary>
    private async Task ShowLanguageDialogAsync(bool isFirstRun)
    {
        var combo = new ComboBox { Width = 260, HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var lang in LocalizationService.EnabledLanguages)
        {
            combo.Items.Add(new ComboBoxItem { Content = lang.NativeName, Tag = lang.Code });
        }
        // FirstOrDefault on the tuple yields (null, 0) when no item matches, so the first language
        // is selected in that case.
        var currentIndex = combo.Items
            .Select((item, idx) => (item, idx))
            .FirstOrDefault(t => (t.item as ComboBoxItem)?.Tag as string == LocalizationService.CurrentLanguage)
            .idx;
        combo.SelectedIndex = currentIndex;

        var title = isFirstRun ? "Select Language / 言語を選択" : LocalizationService.GetString("SelectLanguageTitle");
        var body = isFirstRun
            ? "Please select the display language. You can change it later from Settings.\n表示言語を選択してください。あとから設定で変更できます。"
            : LocalizationService.GetString("SelectLanguageBody");
        var dialog = new ContentDialog
        {
            Title = title,
            Content = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap },
                    combo
                }
            },
            PrimaryButtonText = isFirstRun ? "OK" : LocalizationService.GetString("Ok"),
            XamlRoot = RootGrid.XamlRoot
        };

        // The result is ignored and the dialog has only the primary button, so the selected
        // language is applied and saved on close, even when it did not change.
        await dialog.ShowAsync();

        if (combo.SelectedItem is ComboBoxItem item && item.Tag is string code)
        {
            LocalizationService.SetLanguage(code);
            SettingsService.SaveLanguage(code);
            ApplyLocalization();
        }
    }

    /// <summary>
    /// Resets every visible string for the current language, so it can run again after a language
    /// change. It also overwrites the status line with the scan count, which replaces any error
    /// message shown there.
    /// </summary>
    private void ApplyLocalization()
    {
        Title = LocalizationService.GetString("AppTitle");
        HeaderTitleTextBlock.Text = LocalizationService.GetString("AppTitle");
        HeaderSubtitleTextBlock.Text = LocalizationService.GetString("Subtitle");
        FilterTextBox.PlaceholderText = LocalizationService.GetString("FilterPlaceholder");
        IncludeMsStoreCheckBox.Content = LocalizationService.GetString("IncludeMsStore");
        RescanButton.Content = LocalizationService.GetString("Rescan");
        SelectAllButton.Content = LocalizationService.GetString("SelectAll");
        SelectNoneButton.Content = LocalizationService.GetString("SelectNone");
        GenerateButton.Content = LocalizationService.GetString("Generate");
        SettingsButtonText.Text = LocalizationService.GetString("Settings");
        RestorableAppsHeaderTextBlock.Text = LocalizationService.GetString("RestorableAppsHeader");
        ReviewPromptTitleTextBlock.Text = LocalizationService.GetString("ReviewPromptTitle");
        ReviewPromptBodyTextBlock.Text = LocalizationService.GetString(_reviewDestination == ReviewDestination.Vector
            ? "ReviewPromptBodyVector"
            : "ReviewPromptBody");
        NeverAskForReviewButton.Content = LocalizationService.GetString("ReviewPromptNeverAsk");
        SnoozeReviewButton.Content = LocalizationService.GetString("ReviewPromptSnooze");
        ReviewNowButton.Content = LocalizationService.GetString("ReviewPromptReviewNow");
        StatusTextBlock.Text = LocalizationService.Format("ScanResultCount", _restorableApps.Count);
        // The three format items come from XAML in the order both, .ps1 only, .bat only, and
        // GenerateButton_Click reads the selected index with that same order.
        if (OutputFormatComboBox.Items.Count == 3)
        {
            ((ComboBoxItem)OutputFormatComboBox.Items[0]).Content = LocalizationService.GetString("FormatBoth");
            ((ComboBoxItem)OutputFormatComboBox.Items[1]).Content = LocalizationService.GetString("FormatPs1Only");
            ((ComboBoxItem)OutputFormatComboBox.Items[2]).Content = LocalizationService.GetString("FormatBatOnly");
        }
        UpdateNoProviderHeader();
        UpdateSelectedCount();
    }

    private async void RescanButton_Click(object sender, RoutedEventArgs e)
    {
        await ScanAsync();
    }

    /// <summary>
    /// Including or excluding Store apps needs a fresh winget query, so any change to the checkbox
    /// rescans.
    /// </summary>
    private async void IncludeMsStoreCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        await ScanAsync();
    }

    /// <summary>
    /// Hides the list and disables the controls, queries winget and then each provider in turn, and
    /// rebuilds both lists and headers. On failure both lists are emptied and the status line shows
    /// the error.
    /// </summary>
    private async Task ScanAsync()
    {
        SetScanning(true, LocalizationService.GetString("Scanning"));
        try
        {
            var includeMsStore = IncludeMsStoreCheckBox.IsChecked == true;
            var scanResult = await _wingetService.GetWingetCompatibleAppsAsync(includeMsStore);
            // Copies winget's compatible apps so the provider results can be appended without
            // changing scanResult.
            var restorable = new List<AppInfo>(scanResult.Compatible);
            foreach (var provider in _providers)
            {
                restorable.AddRange(await provider.GetInstalledPackagesAsync());
            }

            foreach (var app in restorable)
            {
                // Every selection change on an app recounts the "selected of total" label.
                app.PropertyChanged += (_, _) => UpdateSelectedCount();
            }
            _restorableApps = restorable;

            ApplyFilter(FilterTextBox.Text);
            StatusTextBlock.Text = LocalizationService.Format("ScanResultCount", _restorableApps.Count);

            // Unsupported winget entries are dropped when a restorable app has the same name,
            // ignoring case. For example, an app winget cannot reinstall but Chocolatey lists is
            // shown only in the upper, selectable list.
            var restorableNames = new HashSet<string>(_restorableApps.Select(a => a.Name), StringComparer.OrdinalIgnoreCase);
            _noProviderApps = scanResult.Unsupported
                .Where(a => !restorableNames.Contains(a.Name))
                .ToList();
            NoProviderApps.Clear();
            foreach (var app in _noProviderApps)
            {
                NoProviderApps.Add(app);
            }
            UpdateNoProviderHeader();
        }
        catch (WingetNotFoundException)
        {
            _restorableApps = new List<AppInfo>();
            DisplayedApps.Clear();
            _noProviderApps = new List<AppInfo>();
            NoProviderApps.Clear();
            UpdateNoProviderHeader();
            StatusTextBlock.Text = LocalizationService.GetString("WingetNotFound");
        }
        catch (Exception ex)
        {
            _restorableApps = new List<AppInfo>();
            DisplayedApps.Clear();
            _noProviderApps = new List<AppInfo>();
            NoProviderApps.Clear();
            UpdateNoProviderHeader();
            StatusTextBlock.Text = LocalizationService.Format("ErrorOccurred", ex.Message);
        }
        finally
        {
            // Passes a null message so the count or error text set above stays, then refreshes the
            // selection label even after a failure.
            SetScanning(false, null);
            UpdateSelectedCount();
        }
    }

    /// <summary>
    /// With no unsupported apps the expander is disabled and forced closed, so the splitter and the
    /// pane stay hidden.
    /// </summary>
    private void UpdateNoProviderHeader()
    {
        UnsupportedHeaderTextBlock.Text = LocalizationService.Format("NoProviderAppsHeader", _noProviderApps.Count);
        UnsupportedExpander.IsEnabled = _noProviderApps.Count > 0;
        if (_noProviderApps.Count == 0)
        {
            UnsupportedExpander.IsExpanded = false;
        }
    }

    /// <summary>
    /// When a drag opens the pane, the height the drag already set is kept instead of being reset
    /// to the default 220.
    /// </summary>
    private void UnsupportedExpander_Expanding(Expander sender, ExpanderExpandingEventArgs args)
    {
        RowSplitter.Visibility = Visibility.Visible;
        if (_isDraggingSplitter)
        {
            return;
        }

        RootGrid.RowDefinitions[4].Height = new GridLength(UnsupportedPaneDefaultHeight);
    }

    /// <summary>
    /// Collapsing returns row 4 to Auto so the closed expander takes only its header's height, and
    /// hides the splitter.
    /// </summary>
    private void UnsupportedExpander_Collapsed(Expander sender, ExpanderCollapsedEventArgs args)
    {
        RootGrid.RowDefinitions[4].Height = GridLength.Auto;
        RowSplitter.Visibility = Visibility.Collapsed;
    }

    private void RowSplitter_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        RowSplitter.Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["SubtleFillColorSecondaryBrush"];
    }

    /// <summary>
    /// During a drag the highlight stays even when the pointer leaves the thin splitter.
    /// </summary>
    private void RowSplitter_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        if (_isDraggingSplitter)
        {
            return;
        }

        RowSplitter.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Colors.Transparent);
    }

    /// <summary>
    /// Capturing the pointer keeps move and release events coming to the splitter while the pointer
    /// is outside it.
    /// </summary>
    private void RowSplitter_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        _isDraggingSplitter = true;
        _dragStartPointerY = e.GetCurrentPoint(RootGrid).Position.Y;
        _dragStartLowerHeight = RootGrid.RowDefinitions[4].ActualHeight;
        (sender as UIElement)?.CapturePointer(e.Pointer);
        e.Handled = true;
    }

    private void RowSplitter_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!_isDraggingSplitter)
        {
            return;
        }

        var currentY = e.GetCurrentPoint(RootGrid).Position.Y;
        var delta = currentY - _dragStartPointerY;
        // Dragging up (negative delta) makes the lower panel taller.
        var newHeight = _dragStartLowerHeight - delta;
        newHeight = Math.Clamp(newHeight, UnsupportedPaneMinHeight, UnsupportedPaneMaxHeight);
        RootGrid.RowDefinitions[4].Height = new GridLength(newHeight);
        // Dragging a closed pane opens it when there are apps to show; the Expanding handler sees
        // the drag flag and keeps this height.
        if (!UnsupportedExpander.IsExpanded && _noProviderApps.Count > 0)
        {
            UnsupportedExpander.IsExpanded = true;
        }
        e.Handled = true;
    }

    private void RowSplitter_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        _isDraggingSplitter = false;
        (sender as UIElement)?.ReleasePointerCapture(e.Pointer);
        e.Handled = true;
    }

    /// <summary>
    /// A null message leaves the status line as it is, so the end of a scan does not replace its
    /// result text.
    /// </summary>
    private void SetScanning(bool scanning, string? message)
    {
        ScanningRing.IsActive = scanning;
        AppListView.Visibility = scanning ? Visibility.Collapsed : Visibility.Visible;
        RescanButton.IsEnabled = !scanning;
        GenerateButton.IsEnabled = !scanning;
        OutputFormatComboBox.IsEnabled = !scanning;
        IncludeMsStoreCheckBox.IsEnabled = !scanning;
        if (message is not null)
        {
            StatusTextBlock.Text = message;
        }
    }

    private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        ApplyFilter(FilterTextBox.Text);
    }

    /// <summary>
    /// Rebuilds DisplayedApps from the master list. A blank or whitespace-only filter shows
    /// everything; otherwise an app stays when its Name or Id contains the text, ignoring case. The
    /// result is sorted by name, ignoring case.
    /// </summary>
    private void ApplyFilter(string filter)
    {
        DisplayedApps.Clear();
        IEnumerable<AppInfo> filtered = _restorableApps;
        if (!string.IsNullOrWhiteSpace(filter))
        {
            filtered = filtered.Where(a =>
                a.Name.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                a.Id.Contains(filter, StringComparison.OrdinalIgnoreCase));
        }
        foreach (var app in filtered.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase))
        {
            DisplayedApps.Add(app);
        }
    }

    private void SelectAllButton_Click(object sender, RoutedEventArgs e)
    {
        SetAllSelected(true);
    }

    private void SelectNoneButton_Click(object sender, RoutedEventArgs e)
    {
        SetAllSelected(false);
    }

    /// <summary>
    /// Works on the whole master list, so apps hidden by the current filter are ticked or cleared
    /// too.
    /// </summary>
    private void SetAllSelected(bool selected)
    {
        foreach (var app in _restorableApps)
        {
            app.IsSelected = selected;
        }
        UpdateSelectedCount();
    }

    private void UpdateSelectedCount()
    {
        var selectedCount = _restorableApps.Count(a => a.IsSelected);
        SelectedCountTextBlock.Text = LocalizationService.Format("SelectedCount", selectedCount, _restorableApps.Count);
    }

    /// <summary>
    /// Every selected app is written, including apps hidden by the current filter.
    /// </summary>
    private async void GenerateButton_Click(object sender, RoutedEventArgs e)
    {
        var selectedApps = _restorableApps.Where(a => a.IsSelected).ToList();
        if (selectedApps.Count == 0)
        {
            StatusTextBlock.Text = LocalizationService.GetString("NoAppsSelected");
            return;
        }

        // Index 0 writes both files, 1 only .ps1 and 2 only .bat; with no selection (-1) both are
        // written.
        var wantsPs1 = OutputFormatComboBox.SelectedIndex != 2;
        var wantsBat = OutputFormatComboBox.SelectedIndex != 1;

        var picker = new FileSavePicker();
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
        // A picker built in a desktop WinUI app has to be tied to the window handle before it is
        // shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

        picker.SuggestedStartLocation = PickerLocationId.Desktop;
        // These entries only shape the picker; the extension the user picks is ignored. For
        // example, choosing "backup.ps1" with both formats wanted writes backup.ps1 and backup.bat
        // next to each other.
        if (wantsPs1)
        {
            picker.FileTypeChoices.Add(LocalizationService.GetString("Ps1FileType"), new List<string> { ".ps1" });
        }
        if (wantsBat)
        {
            picker.FileTypeChoices.Add(LocalizationService.GetString("BatFileType"), new List<string> { ".bat" });
        }
        picker.SuggestedFileName = $"Install-Apps_{DateTime.Now:yyyyMMdd_HHmmss}";

        var file = await picker.PickSaveFileAsync();
        if (file is null)
        {
            // A cancelled picker returns null and nothing is written.
            return;
        }

        var directory = Path.GetDirectoryName(file.Path)!;
        var baseName = Path.GetFileNameWithoutExtension(file.Path);
        var writtenFiles = new List<string>();

        // A folder that can't be written, a full disk or a locked file is reported in the status
        // line instead of escaping this async void handler and ending the app.
        try
        {
            if (wantsPs1)
            {
                var ps1Path = Path.Combine(directory, $"{baseName}.ps1");
                // The PowerShell script is written as UTF-8 with a byte order mark, while the
                // batch file uses the encoding ScriptGenerator supplies.
                await File.WriteAllTextAsync(ps1Path, ScriptGenerator.Generate(selectedApps), new UTF8Encoding(true));
                writtenFiles.Add(Path.GetFileName(ps1Path));
            }

            if (wantsBat)
            {
                var batPath = Path.Combine(directory, $"{baseName}.bat");
                await File.WriteAllTextAsync(batPath, ScriptGenerator.GenerateBat(selectedApps), ScriptGenerator.BatFileEncoding);
                writtenFiles.Add(Path.GetFileName(batPath));
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // If the .ps1 write succeeded before the .bat write failed, the .ps1 stays on disk,
            // but only the error is reported.
            StatusTextBlock.Text = LocalizationService.Format("ErrorOccurred", ex.Message);
            return;
        }

        // Lists the file names actually written, the folder and the app count. The review
        // bookkeeping below runs only after a successful write.
        StatusTextBlock.Text = LocalizationService.Format(
            "SavedMessage",
            string.Join(", ", writtenFiles),
            directory,
            selectedApps.Count);

        await RecordSuccessfulScriptGenerationAndMaybeShowReviewAsync();
    }

    /// <summary>
    /// Saves the "has generated a script" flag only the first time it turns true, then checks
    /// eligibility right away.
    /// </summary>
    private async Task RecordSuccessfulScriptGenerationAndMaybeShowReviewAsync()
    {
        if (!_reviewPromptState.HasGeneratedRestoreScript)
        {
            _reviewPromptState.HasGeneratedRestoreScript = true;
            await _reviewPromptStore.SaveAsync(_reviewPromptState);
        }

        ShowReviewPromptIfEligible();
    }

    private void ShowReviewPromptIfEligible()
    {
        // Preview mode comes from the App instance and is passed into the eligibility check
        // together with the current state and time.
        var isPreviewMode = ((App)Application.Current).IsReviewPromptPreviewMode;
        if (ReviewPromptEligibility.ShouldShow(_reviewPromptState, isPreviewMode, DateTime.Now))
        {
            ReviewPromptCard.Visibility = Visibility.Visible;
        }
    }

    private async void SnoozeReviewButton_Click(object sender, RoutedEventArgs e)
    {
        // Records now as the last prompt time and saves it before hiding the card.
        _reviewPromptState.LastPromptedAt = DateTime.Now;
        await _reviewPromptStore.SaveAsync(_reviewPromptState);
        ReviewPromptCard.Visibility = Visibility.Collapsed;
    }

    private async void NeverAskForReviewButton_Click(object sender, RoutedEventArgs e)
    {
        _reviewPromptState.NeverAskAgain = true;
        await _reviewPromptStore.SaveAsync(_reviewPromptState);
        ReviewPromptCard.Visibility = Visibility.Collapsed;
    }

    private async void ReviewNowButton_Click(object sender, RoutedEventArgs e)
    {
        // The request is saved only when the link opened; on failure the card stays visible and
        // the status line shows why.
        if (!OpenReviewDestination())
        {
            return;
        }

        _reviewPromptState.ReviewRequested = true;
        await _reviewPromptStore.SaveAsync(_reviewPromptState);
        ReviewPromptCard.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Both a destination without a link and a failure to start it show the same
    /// destination-specific message. UseShellExecute hands the link to the default handler instead
    /// of running it as a program.
    /// </summary>
    private bool OpenReviewDestination()
    {
        var url = ReviewDestinationResolver.GetReviewUri(_reviewDestination);
        if (url is null)
        {
            StatusTextBlock.Text = LocalizationService.GetString(ReviewOpenFailedLocalizationKey);
            return false;
        }

        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return true;
        }
        catch
        {
            StatusTextBlock.Text = LocalizationService.GetString(ReviewOpenFailedLocalizationKey);
            return false;
        }
    }

    /// <summary>
    /// The Vector destination has its own failure text, and every other destination uses the Store
    /// text.
    /// </summary>
    private string ReviewOpenFailedLocalizationKey => _reviewDestination switch
    {
        ReviewDestination.Vector => "ReviewPromptOpenVectorFailed",
        _ => "ReviewPromptOpenStoreFailed"
    };
}
