/*
 * Records an element's attributes as integer indices. The full constructor casts each enum field
 * to int, then nulls second colour, pattern, top and rotate when their flag is false; color_index1
 * and shape_index are always kept. The empty constructor leaves every field null.
 */
namespace v009_cantseeme
{
	public class UmbrellaAttrRecord
	{
		public UmbrellaAttrRecord()
		{

		}

		public UmbrellaAttrRecord(UmbrellaAttr _attr, bool secondColorActive, bool patternActive, bool topActive, bool rotateActive)
		{
            color_index1 = (int)_attr.firstColor;
            color_index2 = (int)_attr.secondColor;
            pattern_index = (int)_attr.pattern;
            shape_index = (int)_attr.shape;
            top_index = (int)_attr.top;
            rotate = (int)_attr.rotate;

			if(!secondColorActive)
			{
                color_index2 = null;
			}
			if(!patternActive)
			{
                pattern_index = null;
			}
			if(!topActive)
			{
                top_index = null;
			}
			if(!rotateActive)
			{
                rotate = null;
			}
		}

		public int? color_index1;
		public int? color_index2;
		public int? pattern_index;
		public int? shape_index;
		public int? top_index;
		public int? rotate;
	}

}
