/*
 * Edit-mode component that saves and loads CityBuilderShopInterface data as shopInterface under
 * Assets/Resources/City Builder/XML through XMLManager. It logs a line when each step finishes.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using UnityEngine.SceneManagement;
using static XMLStructure;

[ExecuteInEditMode]
public class ExportShopInterface : MonoBehaviour 
{
	public CityBuilderShopInterface ShopInterface;

	public void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "shopInterface", ShopInterface);
		Debug.Log("EXPORT done");
	}

	public void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"City Builder");
		dir = Path.Combine(dir,"XML");
		// Import joins the file name into the path, while Export passes it separately, so both
		// strings must match.
		dir = Path.Combine(dir,"shopInterface");
		ShopInterface = XMLManager.OpenXml<CityBuilderShopInterface>(dir);
		Debug.Log("IMPORT done");
	}
}
