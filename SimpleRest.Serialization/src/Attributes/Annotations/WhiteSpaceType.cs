/*
 * Declares an enum with three named values: Preserve, Replace and Collapse.
 */
namespace SimpleRest.Serialization.Attributes.Annotations
{
    public enum WhiteSpaceType
    {
        Preserve,
        Replace,
        Collapse
    }
}
