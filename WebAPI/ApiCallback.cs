/*
 * Holds one static, publicly assignable callback that takes a string.
 */
using System;

namespace WebAPI
{
    public class ApiCallback
    {
        public static Action<string> InterfaceExpirationCallback;
    }    
}
