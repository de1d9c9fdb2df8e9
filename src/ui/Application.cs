/*
 * Declares an empty Application class with only a parameterless constructor.
 */
using UnityFacade;

namespace ui
{
    public class Application
    {
        
        public Application()
        {
        }
    }
}
