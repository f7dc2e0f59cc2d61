/*
 * Method attribute carrying test data: parameters, expected return value, whether a null return is
 * acceptable, and a TestContext.
 */
using System;

namespace FendaTo.Framework
{
    [AttributeUsage(AttributeTargets.Method)]
    public class TestMethod : Attribute
    {
        public bool NullReturnAcceptable { get; set; }
        public object ReturnValue { get; set; }
        public TestContext TestContext { get; set; }
        public object[] TestParameters { get; set; }
    }
}
