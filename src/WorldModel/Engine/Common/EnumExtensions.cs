/*
 * Lists every value of an enum type, in the order Enum.GetValues returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WorldModel.Engine.Common
{
    public static class EnumExtensions
    {
        public static List<TEnum> GetValues<TEnum>() { 
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToList(); 
        }
    }
}
