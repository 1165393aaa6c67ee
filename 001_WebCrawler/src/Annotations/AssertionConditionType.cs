namespace WebCrawler.Annotations
{
  /// <summary>
  /// Specifies assertion type. If the assertion method argument satisifes the condition, then the execution continues.
  /// Otherwise, execution is assumed to end in current method.
  /// </summary>
  /// <remarks>
  /// Applicable to parameters of assertion methods.
  /// </remarks>
  public enum AssertionConditionType
  {
    /// <summary>
    /// The marked parameter should be evaluated to true.
    /// </summary>
    IS_TRUE = 0,

    /// <summary>
    /// The marked parameter should be evaluated to false.
    /// </summary>
    IS_FALSE = 1,

    /// <summary>
    /// The marked parameter should be evaluated to null value.
    /// </summary>
    IS_NULL = 2,

    /// <summary>
    /// The marked parameter should be evaluated to not null value.
    /// </summary>
    IS_NOT_NULL = 3,
  }
}
