/*
 * Round-trips the social XP cap data through XMLManager. Import reads the SocialCap file under
 * Assets/Resources/City Builder/XML, and Export writes it back under the same name.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

[ExecuteInEditMode]
public class ExportSocialCap : MonoBehaviour 
{
	public SocialXPCap cap;
	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"SocialCap");
		cap = XMLManager.OpenXml<SocialXPCap>(dir);
	}

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "SocialCap", cap);
	}
}
