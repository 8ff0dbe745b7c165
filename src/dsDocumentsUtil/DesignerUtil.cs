using System;
using System.Reflection;

namespace dsDocumentsUtil 
{
    /// <summary>
    /// This utility class is used by the SqlMetal generated ResultSets to find out how they are running
    /// The reason for this is that the SqlCEResultSet are different at design time the CF 
    /// requires a persistent connection at design time, where the rest of the time the reference is a connection string 
    /// </summary>
    public class DesignerUtil
    {
        /// <summary>
        /// This utility method allows a SqlCeResultSet to see if it is going to be instantiated inside a VisualStudio designer
        /// </summary>
        /// <returns>If true this resultset is used at design time</returns>
        public static bool IsDesignTime()
        {
            // typeof(Int32).Assembly is the core library of whichever runtime is loaded, so the
            // public key token at the end of its FullName tells the frameworks apart. ToUpper
            // makes the match ignore the token's case.
            Assembly coreAssembly = typeof(Int32).Assembly;
            if (coreAssembly != null)
            {
                if (coreAssembly.FullName.ToUpper().EndsWith("B77A5C561934E089"))
                {
                    // This is the long token that indicates that the full framework is running
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// This is not simply the inverse of IsDesignTime; an unrecognised runtime makes both
        /// return false.
        /// </summary>
        public static bool IsRunTime()
        {
            Assembly coreAssembly = typeof(Int32).Assembly;
            if (coreAssembly != null)
            {
                if (coreAssembly.FullName.ToUpper().EndsWith("969DB8053D3322AC"))
                {
                    // This is the long token that indicates that the Compact Framework is running
                    return true;
                }
            }

            return false;
        }

    }
}
