/*
 * Factory contracts. The general one creates an object by type, optionally with a name. The
 * generic ones create a T from zero to four arguments, so callers need not construct objects
 * themselves.
 */
using System;

namespace NORVOTRO.Interface.Util
{
    public interface IFactory
    {
        T Create<T>();
        T Create<T>(string name);
        object Create(Type t);
        object Create(Type t, string name);
    }

    public interface IFactory<T>
    {
        T Create();
    }

    public interface IFactory<T, TARG1>
    {
        T Create(TARG1 one);
    }

    public interface IFactory<T, TARG1, TARG2>
    {
        T Create(TARG1 one, TARG2 two);
    }

    public interface IFactory<T, TARG1, TARG2, TARG3>
    {
        T Create(TARG1 one, TARG2 two, TARG3 three);
    }

    public interface IFactory<T, TARG1, TARG2, TARG3, TARG4>
    {
        T Create(TARG1 one, TARG2 two, TARG3 three, TARG4 four);
    }
}
