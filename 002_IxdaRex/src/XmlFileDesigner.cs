/*
 * Exception subclass with no members of its own; its constructors pass message and inner exception
 * straight to Exception.
 */
using System;
namespace IxdaRex {
    public sealed class XmlFileDesigner : Exception
    {
        public XmlFileDesigner() {
            
        }
        public XmlFileDesigner(string a) : base(a) {
            
        }
        public XmlFileDesigner(string a, Exception b) : base(a, b) {
            
        }
    }
}
