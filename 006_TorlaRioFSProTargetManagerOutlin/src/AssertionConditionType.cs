namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>
    /// Values of this enum means conditions for different assertions.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// If <c>value is True</c>.
        /// </summary>
        IS_TRUE,

        /// <summary>
        /// If <c>value is False</c>.
        /// </summary>
        IS_FALSE,

        /// <summary>
        /// If <c>value is null</c>.
        /// </summary>
        IS_NULL,

        /// <summary>
        /// If <c>value is not null</c>.
        /// </summary>
        IS_NOT_NULL
    }
}
