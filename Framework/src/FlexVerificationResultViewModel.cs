/*
 * Backs the dialog shown when a flex subscription check fails. The constructor takes the
 * verification result and copies its first response string into the contact instructions. Only for
 * return code 410 does it also copy the second response string into the flex instructions. It then
 * wires the OK, copy and open-url commands. Show hands the model to a LicenseWindowFactory that
 * this instance creates for itself, and OK closes through that same factory, so Show has to run
 * before OK has a window to close. Failures to copy or open a link, and non-string command
 * parameters, are logged instead of thrown.
 */
using KeyLibrary;
using Framework.Core;
using Framework.Views;
using System;
using System.Diagnostics;
using System.Windows;
using static KeyLibrary.FlexValidator;
using Serilog;

namespace Framework;
internal class FlexVerificationResultViewModel : ViewModel
{
    public FlexVerificationResultViewModel(string appName, string supportUrl, string key, FlexSubResult result)
    {
        this.appName = appName;
        this.supportUrl = supportUrl;
        this.windowFactory = new();
        this.flexSubResult = result;
        this.key = key;

        setPleaseContactBelrovelInstructions(result.responseStrings.Item1);
        // For any other code FlexInstructions stays null, so the dialog gets only the contact
        // text.
        if (result.returnCode == 410)
        {
            setFlexInstructions(result.responseStrings.Item2);
        }

        // The copy and open-url commands receive their bound parameter as an object, and the
        // handlers below act only when it is a string.
        this.OkCommand = this.Command(_ => this.ok());
        this.CopyTextCommand = this.Command(this.copyText);
        this.OpenUrlCommand = this.Command(this.openUrl);

        this.Title = appName;
    }

    public KeyLibrary.LicenseKey ActiveKey => null;
    public readonly LicenseWindowFactory windowFactory;
    private string title;
    public string Title
    {
        get => title;
        set => this.SetField(ref title, value);
    }

    private string appVersion;

    public string AppVersion
    {
        get => appVersion;
        set => this.SetField(ref appVersion, value);
    }

    FlexSubResult flexSubResult;

    private string pleaseContactBelrovelInstructions;
    public string PleaseContactBelrovelInstructions
    {
        get => pleaseContactBelrovelInstructions;
        set => this.SetField(ref pleaseContactBelrovelInstructions, value);
    }

    private string flexInstructions;
    public string FlexInstructions
    {
        get => flexInstructions;
        set => this.SetField(ref flexInstructions, value);
    }

    public void setPleaseContactBelrovelInstructions(string instructions)
    {
        this.pleaseContactBelrovelInstructions = instructions;
    }

    private void setFlexInstructions(string instructions)
    {
        this.flexInstructions = instructions;
    }

    private readonly string appName;
    public string AppName => this.appName;
    private readonly KeyLibrary.New.LicensingVM licensingVM;
    private readonly string supportUrl;
    public string SupportUrl => supportUrl;
    string key = null;
    /// <summary>
    /// With key "abc" this yields the renewal page with "?id=abc" appended. With a null key the
    /// query is dropped. An empty key still appends "?id=" with no value.
    /// </summary>
    public string RenewLicenseUrl => $"https://belrovel.example/my_belrovel.php{(this.key == null ? "" : $"?id={this.key}")}";

    public DelegateCommand OkCommand { get; }

    public DelegateCommand CopyTextCommand { get; }

    public DelegateCommand OpenUrlCommand { get; }

    //---show with this dialog model. tries as hard as it can to not throw.
    public void Show(object ownerWindow)
    {
        // The window is opened through this instance's own factory, and ok() closes it through the
        // same factory.
        this.windowFactory.ShowFlexInfoDialog(this, ownerWindow);
    }

    //-------------

    private void ok()
    {
        this.windowFactory.Close();
    }

    private void openUrl(object url)
    {
        if (url is string urlString)
        {
            try
            {
                // UseShellExecute lets the shell pass the URL to the default handler. The returned
                // Process is disposed at once because nothing waits on it.
                using var _ = Process.Start(new ProcessStartInfo { FileName = urlString, UseShellExecute = true });
            }
            catch (Exception e)
            {
                Log.Error(e, "couldn't open browser to url '{url}'", url);
            }
        }
        else
        {
            Log.Error("asked to open a non-string url");
        }
    }

    private void copyText(object text)
    {
        if (text is string textString)
        {
            try
            {
                // The clipboard can throw while another process holds it open. The error is logged
                // and the dialog stays usable.
                Clipboard.SetText(textString);
            }
            catch (Exception e)
            {
                Log.Error(e, "couldn't write to the clipboard");
            }
        }
        else
        {
            Log.Error("asked to copy a non-string to the clipboard");
        }
    }
}
