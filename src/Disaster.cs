/*
 * Unless the last connection was earlier today, rolls whether one random disaster starts, with a
 * chance that falls as more buildings are already hit; SetDisasterParameters sets the static
 * tuning every later check uses.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Disaster
{
	static int basePercent = 50;
	static int maxDisaster = 2;
	static int diminishingPercent = 10; 

	public static void SetDisasterParameters(int max, int percent, int diminishing)
	{
		basePercent = percent;
		maxDisaster = max;
		diminishingPercent = diminishing;
	}


	public static XMLStructure.Disasters CheckIfDisaster (DateTime LastConnection, List<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding> lPB)
	{
		XMLStructure.Disasters disaster = new XMLStructure.Disasters();
		disaster.DisastersInProgress = new List<XMLStructure.DisasterFX.TypeOfDisaster>();
		
		// A same-day check returns an empty list.
		if (LastConnection.Date == DateTime.UtcNow.Date) {
			return disaster;	
		}

		int nbDisaster = 0;
		// Integer Range excludes its maximum, so values run from 0 to the name count minus two.
		int nbDisasterType = Enum.GetNames (typeof (XMLStructure.DisasterFX.TypeOfDisaster)).Length - 1;
		XMLStructure.DisasterFX.TypeOfDisaster tod = (XMLStructure.DisasterFX.TypeOfDisaster)UnityEngine.Random.Range (0, nbDisasterType);

		foreach (XMLStructure.CityBuilderBuildingInGrid.PlotBuilding PB in lPB)
		{
			nbDisaster += PB.ListBuilding.FindAll( x => x.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None).Count;
		}

		// With 50 and 10, two existing disasters give 30; six give the floor of 10.
		float tPercent = Math.Max (10f, (float)(basePercent - nbDisaster * diminishingPercent));

		float val = UnityEngine.Random.Range(0f, 100f);
		// More than maxDisaster buildings already hit blocks any new disaster.
		if (val < tPercent && nbDisaster <= maxDisaster) {
			disaster.DisastersInProgress.Add(tod);
		}
			
		return disaster;
	}
}
