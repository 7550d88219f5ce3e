/*
 * Drives an image fill as a hold timer. StartInput arms it and clears the fill. Each DownInput
 * call while armed adds the frame time and sets the fill to elapsed over target. StopInput disarms
 * it and clears the fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunnerTutoLoad : MonoBehaviour
{
	public Image fillAmount;

	public bool startTimer;

	/// <summary>
	/// -1 marks the timer as not running.
	/// </summary>
	public float currentTimer = -1f;

	public float targetTimer = 0.35f;

	public void StartInput(float target = 0.35f)
	{
		this.currentTimer = 0f;
		this.targetTimer = target;
		this.startTimer = true;
		if (this.fillAmount != null)
		{
			this.fillAmount.fillAmount = 0f;
		}
	}

	public void SetFillAmount(float i)
	{
		if (this.fillAmount == null)
		{
			this.fillAmount = base.GetComponent<Image>();
		}
		this.fillAmount.fillAmount = i;
	}

	public void DownInput()
	{
		if (this.startTimer)
		{
			this.currentTimer += Time.deltaTime;
			// With target 0.35, held frames totalling 0.175 s give a fill of 0.5.
			this.fillAmount.fillAmount = this.currentTimer / this.targetTimer;
		}
	}

	public void StopInput()
	{
		this.currentTimer = -1f;
		this.startTimer = false;
		if (this.fillAmount != null)
		{
			this.fillAmount.fillAmount = 0f;
		}
	}

	private void Awake()
	{
		this.fillAmount = base.GetComponent<Image>();
	}

	private void Update()
	{
	}
}
