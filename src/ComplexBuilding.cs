/*
 * Adds level morphing and a looping animation to a building whose model is a skinned mesh with one
 * blend shape per level, named after the building plus ".lvl_" and the level number. Init finds
 * the SkinnedMeshRenderer and the ComplexBuildingAnim on the first child. LaunchUpgrade or
 * RestoreBuilding choose which shape fades out and which fades in, UpdatePlayGamePhase moves both
 * weights during an upgrade, and ValidUpgradeCallBack snaps them to their final values. The
 * animation is given the current level and played when a cycle starts or is restored, and stopped
 * when the cycle stops or ends.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.CityBuilderBuildingInGrid;
using static NetworkLowAPI;


public class ComplexBuilding : Building
    {
        /// <summary>
        /// May be null when the model has no animation component; every use in this class checks
        /// for null first.
        /// </summary>
        protected ComplexBuildingAnim cBA;

        SkinnedMeshRenderer sMR;
        public SkinnedMeshRenderer SMR
        {
            get { return sMR; }
        }

        int currentIndex = -1;
        /// <summary>
        /// Blend-shape weight change per unit of currentRefreshRate during an upgrade.
        /// </summary>
        float speed = 1f;

        /// <summary>
        /// On a successful launch, step 0 has no shape to fade out (-1); otherwise the shape faded
        /// in last becomes the one to fade out. The new target is lvl_(step + 1). Speed is 100 /
        /// TimeToUp: TimeToUp 50 gives 2, so the target reaches 100 once the refresh amounts add up
        /// to 50. A zero TimeToUp uses 100 instead of dividing.
        /// </summary>
        public override bool LaunchUpgrade()
	{
		bool ret = base.LaunchUpgrade();
		if (ret)
		{
			// CODE RELATIF AUX NOUVELLES FORMES
		        currentShapeIndex = ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep == 0) ?  -1 : nextShapeIndex;
		        nextShapeIndex = sMR.sharedMesh.GetBlendShapeIndex(name + ".lvl_" + ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1));
		
		        if (BuildingSettings.CurrentBuildingSetting.TimeToUp == 0)
			        speed = 100;
		        else
			        speed = 100.0f / (float)BuildingSettings.CurrentBuildingSetting.TimeToUp;
		}
		return ret;
	}

        /// <summary>
        /// Tints every material translucent dark red, and clears the weight of the shape whose
        /// index equals the current step.
        /// </summary>
        public override void HideMesh()
        {
            foreach (Material mat in sMR.materials)
            {
                mat.color = new Color(0.4f, 0.0f, 0.0f, 0.5f);
            }
            sMR.SetBlendShapeWeight((int)BuildingSettings.CurrentBuildingSetting.CurrentStep, 0);

        }

        /// <summary>
        /// Sets the next-level shape to full weight before returning the materials to white.
        /// </summary>
        public override void ShowMesh()
        {
            UpdateMesh(100.0f);
            foreach (Material mat in sMR.materials)
            {
                mat.color = Color.white;
            }
        }

        /// <summary>
        /// Only positive values apply; the default -1 does nothing. The weight goes on shape
        /// lvl_(step + 1), which then becomes the current shape. A partial value also recomputes
        /// speed from TimeToUp.
        /// </summary>
        public override void UpdateMesh(float value = -1.0f)
        {
            if (value > 0.0f)
            {
                nextShapeIndex = sMR.sharedMesh.GetBlendShapeIndex(name + ".lvl_" + ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1));
                sMR.SetBlendShapeWeight(nextShapeIndex, value);
                currentShapeIndex = nextShapeIndex;
                if (value != 100.0f)
                    speed = 100.0f / (float)BuildingSettings.CurrentBuildingSetting.TimeToUp;
            }
        }

        /// <summary>
        /// The projector holder is looked up under HolderGUI on first need and then cached. For
        /// special animations it is hidden before the animation resets its shapes.
        /// </summary>
        public override void StopCycle(bool checkHero = true, bool cycleEvenBeCollected = false)
        {
            if (cBA != null)
            {
                if (cBA.specialAnim)
                {
                    if (projectorHolder == null)
                        projectorHolder = HolderGUI.FindChild("projectorHolder").gameObject;
                    projectorHolder.SetActive(false);
                }
                cBA.Stop();
            }
            
            base.StopCycle(checkHero, cycleEvenBeCollected);
        }

        float currentValue;
        int currentShapeIndex;
        int nextShapeIndex;

        /// <summary>
        /// During an upgrade, each update lowers the old shape and raises the new one by speed ×
        /// currentRefreshRate, cross-fading the two levels. Otherwise, if the cycle has ended while
        /// the animation still plays, the animation is stopped here, with the projector hidden
        /// first for special animations.
        /// </summary>
        protected override void UpdatePlayGamePhase ()
		{
			base.UpdatePlayGamePhase ();

            if (_UpgradeInProgress && sMR != null)
            {
                if (currentShapeIndex != -1)
                    sMR.SetBlendShapeWeight(currentShapeIndex, sMR.GetBlendShapeWeight(currentShapeIndex) - speed * currentRefreshRate);
                sMR.SetBlendShapeWeight(nextShapeIndex, sMR.GetBlendShapeWeight(nextShapeIndex) + speed * currentRefreshRate);
            }
            else if (!_CycleInProgress && cBA != null &&  cBA.IsPlaying()){
                if (cBA.specialAnim)
                {
                    if (projectorHolder == null)
                        projectorHolder = HolderGUI.FindChild("projectorHolder").gameObject;
                    projectorHolder.SetActive(false);
                }
                cBA.Stop();
            }
        }


        GameObject projectorHolder;


        /// <summary>
        /// Recomputes the fade-out and fade-in shapes the same way LaunchUpgrade does, so a
        /// restored upgrade morphs toward lvl_(step + 1).
        /// </summary>
        protected override void RestoreBuilding(TimeSpan t)
        {
            base.RestoreBuilding(t);
            currentShapeIndex = ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep == 0) ?  -1 : nextShapeIndex;
            nextShapeIndex = sMR.sharedMesh.GetBlendShapeIndex(name + ".lvl_" + ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1));
        }

        /// <summary>
        /// Sets the animation level before base.RestoreCycle: 0 while the building must still be
        /// built, otherwise step + 1.
        /// </summary>
        public override void RestoreCycle()
        {

            if (cBA != null)
            if (MustBeBuilded)
                cBA.Lvl = 0;
            else
                cBA.Lvl = (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;

            base.RestoreCycle();
        }

        protected override void RestoreUsualCycle(TimeSpan t)
        {
            base.RestoreUsualCycle(t);
            if (cBA != null)
                cBA.Play();
        }

        

        /// <summary>
        /// The animation starts only if the base actually began a cycle and the building type is
        /// not House.
        /// </summary>
        protected override void StartCallBack(int id)
        {
            base.StartCallBack(id);
            if (_CycleInProgress && BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House)
                if (cBA != null)
                {
                    cBA.Lvl = (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;
                    cBA.Play();
                }
        }

        /// <summary>
        /// Both components come from the first child. Buildings named playground and adventure_park
        /// use the non-simple two-shape loop. Names containing nightclub enable the projector
        /// effect, using the building's flip.
        /// </summary>
        public override bool Init(Transform t, CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context, bool isFlip = false)
        {
            bool ret = base.Init(t, _b, reloadMap, context, isFlip);

            sMR = transform.GetChild(0).GetComponent<SkinnedMeshRenderer>();
            cBA = transform.GetChild(0).GetComponent<ComplexBuildingAnim>();
            if (cBA != null)
            {
                cBA.simpleAnim = name != "playground" && name != "adventure_park";
                if (name.Contains("nightclub"))
                {
                    cBA.IsFlip = IsFlip;
                    cBA.specialAnim = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Snaps the morph to its end (old shape 0, new shape 100) before base validation, even if
        /// the update-driven fade had not finished.
        /// </summary>
        protected override void ValidUpgradeCallBack(int id)
        {
            // CODE SPECIFIQUE A CES BATIMENTS (CHANGEMENT DE FORMES)
            if (cBA != null)
                cBA.Lvl = (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;
            if (currentShapeIndex != -1)
                sMR.SetBlendShapeWeight(currentShapeIndex, 0);

            sMR.SetBlendShapeWeight(nextShapeIndex, 100);
            currentShapeIndex = nextShapeIndex;

            base.ValidUpgradeCallBack(id);
        }
	}
