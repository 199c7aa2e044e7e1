using System.Collections.Generic;
using System.Linq;

namespace WorldBuilder.Misc
{
    public static class TagsUtility
    {
        /// <summary>
        /// Check that the two HashSets are exactly the same
        /// </summary>
        /// <param name="tags1"></param>
        /// <param name="tags2"></param>
        /// <returns></returns>
        public static bool IsEqual(HashSet<string> tags1, HashSet<string> tags2)
        {
            // Sets hold no duplicates. Once the counts match, checking one direction proves
            // equality.
            if (tags1.Count != tags2.Count)
            {
                return false;
            }
            foreach (string tag in tags1)
            {
                if (!tags2.Contains(tag))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check that the tags contains all containerTags
        /// </summary>
        /// <param name="containerTags"></param>
        /// <param name="tags"></param>
        /// <returns></returns>
        public static bool IsContainedIn(HashSet<string> containerTags, HashSet<string> tags)
        {
            // A smaller container cannot hold every tag. An empty tags set always counts as
            // contained.
            if (containerTags.Count < tags.Count)
            {
                return false;
            }
            foreach (string tag in tags)
            {
                if (!containerTags.Contains(tag))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check if any of the tags in tags1 are in tags2
        /// </summary>
        /// <param name="tags1"></param>
        /// <param name="tags2"></param>
        /// <returns></returns>
        public static bool HasOverlap(HashSet<string> tags1, HashSet<string> tags2)
        {
            // An empty tags1 always gives false, whatever tags2 holds.
            foreach (string tag in tags1)
            {
                if (tags2.Contains(tag))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
