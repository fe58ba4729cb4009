using WelsaZa.Models.JsonObjects;

namespace WelsaZa.ViewModels
{
    /// <summary>
    /// One entry of the card's expiry month picker; Number runs 1 to 12 and is what the card
    /// stores.
    /// </summary>
    public class Month
    {
        public string Name { get; set; }
        public int Number { get; set; }
    }

    /// <summary>
    /// One entry of the card's expiry year picker; Name is the year written out, Number the year
    /// the card stores.
    /// </summary>
    public class Year
    {
        public string Name { get; set; }
        public int Number { get; set; }
    }

    /// <summary>
    /// One entry of the card type picker; the card stores the numeric value of CreditCardType,
    /// and Image is the tile picture of that type.
    /// </summary>
    public class CardType
    {
        public string Name { get; set; }
        public CreditCardType CreditCardType { get; set; }
        public string Image { get; set; }
    }

    /// <summary>
    /// One entry of the personal ID kind picker; PersonalType is the code the entry stores for
    /// that kind ("tdl", "tss", "tp" or "tm").
    /// </summary>
    public class PersonalIDKind
    {
        public string Name { get; set; }
        public PersonalIDsPageType Kind { get; set; }
        public string PersonalType { get; set; }
    }
}
