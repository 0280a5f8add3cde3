/*
 * Delegate that builds a fresh IJsonWrapper, letting the caller choose which wrapper type is
 * created.
 */
namespace LitJson
{
    public delegate IJsonWrapper WrapperFactory ();
}
