/*
 * Pairs a stored object with the runtime type recorded when AddIKunObject or SetIKunObject saved
 * it.
 */
using System;

namespace IKunScriptLibrary
{
    public class IKunObject
    {
        public Type type;
        public Object obj;

        public IKunObject(Type type, Object obj)
        { 
            this.type = type;
            this.obj = obj;
        }
    }
}
