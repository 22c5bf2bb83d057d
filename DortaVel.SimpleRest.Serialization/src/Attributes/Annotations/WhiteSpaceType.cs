/*
 * Defines three white-space handling modes: Preserve, Replace and Collapse.
 */
namespace DortaVel.SimpleRest.Serialization.Attributes.Annotations
{
    public enum WhiteSpaceType
    {
		Preserve,
		Replace,
		Collapse
    }
}
