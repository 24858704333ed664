/*
 * Holds one card's indices (card, line, colour and an optional pattern) so they can be stored in a
 * question detail record.
 */
using ELLEVO;
using UnityEngine;


namespace a013_dropcard
{
    public class CardAttrRecord
    {
        public CardAttrRecord()
        {

        }

        public int card_index { get; set; }
        public int line_index { get; set; }
        public int color_index { get; set; }
        public int? pattern_index { get; set; }

        public static CardAttrRecord CreateCardAttrRecord(int card_index, int line_index, int color_index, int pattern_index)
        {
            var temp = new CardAttrRecord();
            temp.card_index = card_index;
            temp.line_index = line_index;
            temp.color_index = color_index;
            // -1 means the card has no pattern, so pattern_index stays null instead of storing -1.
            if(pattern_index != -1)
                temp.pattern_index = pattern_index;

            return temp;
        }
    }
}
