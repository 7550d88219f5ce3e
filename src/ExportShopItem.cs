/*
 * Saves and loads the shop items as the shop XML under Assets/Resources/Base/XML, and can sort the
 * city-builder items. Export and Import are virtual, so a subclass can change either step.
 */
using UnityEngine;
using System;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using static XMLStructure;

[ExecuteInEditMode]
public class ExportShopItem : MonoBehaviour
{
	public XMLStructure.ShopItems shop;

	public virtual void Export()
	{
		string dir = System.IO.Path.Combine("Assets", "Resources");
		dir = System.IO.Path.Combine(dir,"Base");
		dir = System.IO.Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "shop", shop);
	}

	public virtual void Import()
	{
		string dir = System.IO.Path.Combine("Assets", "Resources");
		dir = System.IO.Path.Combine(dir,"Base");
		dir = System.IO.Path.Combine(dir,"XML");
		dir = System.IO.Path.Combine(dir,"shop");
		shop = XMLManager.OpenXml<XMLStructure.ShopItems>(dir);
	}

    public void SortCityByPrice()
    {
        // List.Sort is not stable, so items that are equal on both keys may swap places.
        shop.CityBuilderShopItem.Items.Sort(CompareItemsByPrice);
    }

    /// <summary>
    /// Null items sort first. Other items are ordered by currency Id and then by ascending amount,
    /// so prices are only compared within the same currency. For example, two items with the same
    /// Id priced 50 and 20 come out as 20, 50. Currency must be non-null.
    /// </summary>
    static int CompareItemsByPrice(XMLStructure.ShopItems.CityBuilderShop.Item x, XMLStructure.ShopItems.CityBuilderShop.Item y)
    {
        if (x == null)
        {
            if (y == null)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }
        else
        {
            if (y == null)
            {
                return 1;
            }

            int retval = x.Currency.Id.CompareTo(y.Currency.Id);

            if (retval != 0)
            {
                return retval;
            }
            else
            {
                return x.Currency.Amount.CompareTo(y.Currency.Amount);
            }
        }
    }
}
