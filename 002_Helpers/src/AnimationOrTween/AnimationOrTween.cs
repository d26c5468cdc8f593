namespace AnimationOrTween
{
	/// <summary>
	/// Tween actions that can also be applied to animations.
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
        /// <summary>
        /// Appending members keeps the existing integer values; inserting one shifts every value
        /// after it.
        /// </summary>
        OnDoubleClick,

        /// <summary>
        /// Hover or selection with a joystick.
        /// </summary>

        OnSelect,
        OnSelectTrue,
        OnSelectFalse,
    };

	/// <summary>
	/// Direction for the animation to be played.
	/// </summary>

	public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 };

	/// <summary>
	/// Whether the GameObject should be enabled for the animation to play.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// Explicit values keep serialised settings stable if members are reordered.
		/// </summary>
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	};

	/// <summary>
	/// What to do with the object at the end of the animation.
	/// </summary>

	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	};
}
