namespace Stores
{
    /// <summary>
    /// Card type names as the card data writes them.
    /// </summary>
    public class Card
    {
        public const string TYPE_AIR = "air";
    }
}
