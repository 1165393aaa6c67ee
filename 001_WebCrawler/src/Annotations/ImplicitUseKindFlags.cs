/*
 * Bit flags for kinds of implicit use; Default combines the first three flags, value 7.
 */
using System;

namespace WebCrawler.Annotations
{
  [Flags]
  public enum ImplicitUseKindFlags
  {
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    Access = 1,

    Assign = 2,

    InstantiatedWithFixedConstructorSignature = 4,

    InstantiatedNoFixedConstructorSignature = 8
  }
}
