/*
 * When the animation ends, calls FunctionName on the CityBuilderManager through Invoke with no
 * delay, or on obj through SendMessage when gM is any other manager or null, then runs the base
 * End.
 */
using UnityEngine;

public class LaunchFunctionAfterAnim : AnimIsEnded
{
	public GameManager gM;
	public GameObject obj;
	public string FunctionName;

	protected override void End()
	{
		if(gM is CityBuilderManager)
			((CityBuilderManager)gM).Invoke(FunctionName, 0);
		else
			obj.SendMessage(FunctionName);
		
		base.End();
	}
}
