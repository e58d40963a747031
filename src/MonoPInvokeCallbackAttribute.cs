/*
 * Empty marker attribute; its constructor accepts a type and discards it.
 */
using System;

public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
    public MonoPInvokeCallbackAttribute(System.Type type) { }
}
