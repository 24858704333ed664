/*
 * Image kinds of a block; wings, birds and beaks come in left-right pairs.
 */
namespace v001_pairing
{
    public enum BlockImageType
    {
        body,
        head,
        hat,
        face,
        leftWing,
        rightWing,
        leftBird,
        rightBird,
        leftBeak,
        rightBeak,
    }
}
