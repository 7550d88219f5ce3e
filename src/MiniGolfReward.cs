using UnityEngine;

/// <summary>
/// Mini golf reward. Contains reward information for levels.
/// </summary>
public class MiniGolfReward : MonoBehaviour
{
	/// <summary>
	/// The current rewards.
	/// </summary>
	public XMLStructure.MiniGolf.reward currentRewards;

	/// <summary>
	/// The cam position of the camera.
	/// </summary>
	public Vector3 CamPos;

	/// <summary>
	/// The magnet offset bonus during the gameplay.
	/// </summary>
	public float MagnetOffset;
}
