/*
 * Stores colour options in an ArrayList and finds one by name first, then by ID, making a random
 * colour when neither matches.
 */
namespace FlexPlugIn
{
    using System.Collections;
    
    public class OptionColorList : ArrayList
    {
        public OptionColor Add(int id, string name, string color)
        {
            OptionColor opt;
            
            // A non-null name always wins: the entry gets ID -1 and the id argument is dropped.
            // Duplicates are not checked, so lookups return the first one added.
            if (name != null)
            {
                opt = new OptionColor(name, color);
            }
            else
            {
                opt = new OptionColor(id, color);
            }
            
            base.Add(opt);
            
            return opt;
        }

        public OptionColor GetOptionColor(string name, int id)
        {
            try
            {
                foreach (OptionColor color in this)
                {
                    // ID-keyed entries have a null Name, so a null name skips this search and
                    // is looked up by ID below.
                    if (name != null && color.Name == name)
                    {
                        return color;
                    }
                }
                
                foreach (OptionColor color in this)
                {
                    if (color.ID == id)
                    {
                        return color;
                    }
                }
            }
            catch
            {
            }
            
            // This is reached on no match or on any exception during the search. The new option is
            // returned but not added to the list, so repeated misses for one ID can give different
            // colours.
            return new OptionColor(id, OptionColor.CreateRandomOptionColor());
        }
    }
}
