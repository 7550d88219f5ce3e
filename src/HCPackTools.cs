/// <summary>
/// Converts a pack identifier into a hard-currency amount. GetValueFromPackID reads the number
/// after the last '.' or '_', and GetUpdatedPackQty maps it through a fixed table.
/// </summary>
public class HCPackTools
{
    /// <summary>
    /// Method for resolve HardCurrency by PackNb
    /// </summary>
    /// <param name="packID"></param>
    /// <returns></returns>
    public static int GetValueFromPackID(string packID)
    {
        int valueToReturn = 0;
        string[] packNbArray = packID.Split('.', '_');
        if (packNbArray != null && packNbArray.GetLength(0) > 0)
        {
            // int.Parse throws FormatException when the last segment is not a plain integer, and
            // nothing here catches it.
            valueToReturn = int.Parse(packNbArray[packNbArray.GetLength(0) - 1]);
        }
        
        valueToReturn = GetUpdatedPackQty(valueToReturn);

        return valueToReturn;
    }

    public static int GetUpdatedPackQty(int packQty)
    {
        int updatedPackQty = -1;
        switch (packQty)
        {
            case 50:
                updatedPackQty = 55;
                break;
            case 250:
                updatedPackQty = 275;
                break;
            case 550:
                updatedPackQty = 550;
                break;
            case 1500:
                updatedPackQty = 1500;
                break;
            case 5000:
                updatedPackQty = 5000;
                break;
            case 12500:
                updatedPackQty = 12500;
                break;
            // Any quantity not in the table, including the 0 left by a failed lookup, yields 0
            // hard currency.
            default:
                updatedPackQty = 0;
                break;
        }

        return updatedPackQty;
    }
}
