/*
 * Button subclass with a hiding alloc; setupWithImages sets image1 as the background through the
 * implementation object.
 */
using ui;

namespace CommonCode
{
	public class Checkbox : ui.Button
	{
		public Checkbox()
		{
		}
		public	new static  Checkbox alloc()
		{
			return new Checkbox();
		}
		
		public void setupWithImages(string image1,string image2,bool asd,bool vcx)
		{
			getImpl()._setBackgroundImage(image1);		
		}		
	}
}
