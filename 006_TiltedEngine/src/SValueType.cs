/*
 * The kinds an SValue can hold; RectangleShapeProducer checks Type against Integer.
 */
namespace TiltedEngine
{
    public enum SValueType
    {
        Array,
        Object,
        Boolean,
        Double,
        Float,
        Integer,
        String,
        IntegerArray,
        Null
    }
}
