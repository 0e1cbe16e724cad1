/*
 * Actions a trigger can apply to an active state: none, activate, deactivate or toggle.
 */
namespace Jalromex.World
{
	public enum TriggerActionType
	{
		None,
		Activate,
		Deactivate,
		ToggleActiveState		
	}
}
