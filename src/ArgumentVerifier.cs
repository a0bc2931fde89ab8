/*
 * Guard helpers: CantBeNull throws ArgumentNullException for a null argument, and ShouldBeTrue
 * throws ArgumentException with the given message when the predicate returns false.
 */
using System;

public static class ArgumentVerifier
{    
    public static void CantBeNull(object argument, string name)
    {
        if (argument == null)
        {
            throw new ArgumentNullException(name);
        }
    }

    public static void ShouldBeTrue<T> (Func<T, bool> checkFunc, T argument, string formattedError)
    {
        CantBeNull(checkFunc, "checkFunc");

        if (!checkFunc(argument))
        {
            throw new ArgumentException(formattedError);
        }        
    }
}
