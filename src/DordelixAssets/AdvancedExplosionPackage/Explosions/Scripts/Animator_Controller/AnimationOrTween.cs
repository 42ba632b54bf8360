using UnityEngine;

namespace AnimationOrTween
{
	public enum DisableCondition
	{
		/// <summary>
		/// The signs match Direction, so Reverse pairs with -1 and Forward with 1.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// What action to take when the toggle event happens.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
	}

	/// <summary>
	/// What action to perform on the tweened target.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Toggle is 0, between the two signed directions.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// Condition that must be met for the OnClick notification to be sent.
	/// </summary>

	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}
