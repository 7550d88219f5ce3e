/*
 * Builds bug-report emails and opens them in the device's mail client through a mailto URL. The
 * body holds device and build details plus either content stored by SetBugReportContent or the
 * current profile bytes, passed through StringFormatingTools.ConvertToRot13. DataImportation runs
 * that same conversion on a report file before loading it with
 * CityBuilderProfileManager.FromStringData. A report is sent from the loading screen button, or
 * from the options screen after ten presses of a hidden button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class EmailManager : MonoBehaviour {

    private static string contactEmail = "support@studio.example";
    private static EmailManager instance;
    private static string bugReportContent;
	private static int clicksLeftBeforeSendReport = 10;
    public GameObject bugReportButtonOnLoad;

    //Init instance
    public void Awake()
    {
        // The newest EmailManager wins: the previous one's GameObject is destroyed.
        if (instance != null)
        {
            Destroy(instance.gameObject);
        }
        instance = this;
    }

    public void CallSendBugReport()
    {
        SendBugReport("Chargement");
    }

	public void SecretReportSendingButton()
	{
		// The counter is static, so presses add up across instances. The report is sent on exactly
		// the tenth press. After that the count goes negative and never equals zero again during
		// that run.
		if ((clicksLeftBeforeSendReport -= 1) == 0)
        {
			SendBugReport("Options");
        }
	}

    public static void SetBugReportContent(string pContent)
    {
        bugReportContent = pContent;
    }

    public static void ActivateBugReportButtonOnLoad()
    {
        if (instance != null && instance.bugReportButtonOnLoad != null)
        {
            instance.bugReportButtonOnLoad.SetActive(true);
        }
    }

    public static void SendBugReport(string pReportFrom)
    {
        //SECRET CODE REPORT BUGS
        string eMailSubject = "CampingParadis [BugReport]";
        StringBuilder eMailBody = new StringBuilder();

        eMailBody.AppendLine("-----------");

        if (GPGSCenter.Instance != null)
        {
            eMailBody.AppendLine("GameCenterId: " + GPGSCenter.Instance.GetGameCenterID());
        }

        eMailBody.AppendLine("SystemID: " + SystemInfo.deviceUniqueIdentifier);
        eMailBody.AppendLine("DeviceModel: " + SystemInfo.deviceModel);
        eMailBody.AppendLine("DeviceName: " + SystemInfo.deviceName);
        eMailBody.AppendLine("DeviceType: " + SystemInfo.deviceType);
        eMailBody.AppendLine("BuildNumber: " + Application.version);
		eMailBody.AppendLine("BuildNumberUniform: " + CityBuilderProfileManager.NewGameData.version);
        eMailBody.AppendLine("PhoneDate: " + System.DateTime.Now.ToString("dd / MM / yyyy HH:mm:ss"));
        eMailBody.AppendLine("ReportSentFrom: " + pReportFrom);

        eMailBody.AppendLine("-----------");
        eMailBody.AppendLine();
        eMailBody.AppendLine("-----------");

        // Stored content is used by the next report only and then cleared. Without it, the profile
        // bytes are decoded with Encoding.Default.
        if (!string.IsNullOrEmpty(bugReportContent))
        {
            eMailBody.AppendLine(StringFormatingTools.ConvertToRot13(bugReportContent));
            bugReportContent = null;
        }
        else
        {
            eMailBody.AppendLine(StringFormatingTools.ConvertToRot13(System.Text.Encoding.Default.GetString(CityBuilderProfileManager.ToBytes())));
        }

        eMailBody.AppendLine("-----------");

        SendEmail(eMailBody.ToString(), eMailSubject);
    }

    // SendEmail, you can send anything (string or data file)
    public static void SendEmail(string eMailBody, string eMailSubject)
    {
        string mailFixedSubject = eMailSubject;

        // Adds a platform tag and the device model to every subject.
        mailFixedSubject += "[ANDROID]";

        mailFixedSubject += "[" + SystemInfo.deviceModel + "]";

        string fixedEmailSubject = MyEscapeURL(mailFixedSubject);
    
        string fixedEmailBody = MyEscapeURL(eMailBody);

        Application.OpenURL("mailto:" + contactEmail + "?subject=" + fixedEmailSubject + "&body=" + fixedEmailBody);
    }

    // Probleme avec URL.EscpaeURL qui ecrit des + à la place des espaces, on les remplace
    private static string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
