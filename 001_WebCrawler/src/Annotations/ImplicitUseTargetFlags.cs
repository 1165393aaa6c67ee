/*
 * Bit flags for implicit-use targets; WithMembers is Itself plus Members, value 3.
 */
using System;

namespace WebCrawler.Annotations
{
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = Itself,

    Itself = 1,

    Members = 2,

    WithInheritors = 4,

    WithMembers = Itself | Members
  }
}
