/*
 * Wraps late binding. LoadType, or the two-argument constructor, must run first: it loads an
 * assembly from a file and resolves one type by name. CreateInstance, MethodInvoke and the event
 * helpers then act on that type. CreateInstance and MethodInvoke return null rather than throwing.
 * The event helpers have no catch, so an unmatched method name or signature raises from
 * Delegate.CreateDelegate.
 */
using System;
using System.Runtime;
using System.Reflection;

namespace Beldator.Utilities
{
    public class DZUtilityAssembly
    {
        protected Assembly assembly = null;
        protected Type type = null;

        public DZUtilityAssembly()
        {
        }

        public DZUtilityAssembly(String fromFile, String typeName)
        {
            // The constructor discards LoadType's result, so failure shows up later as
            // CreateInstance returning null.
            LoadType(fromFile, typeName);
        }

        public Boolean LoadType(String fromFile, String typeName)
        {
            if (string.IsNullOrEmpty(fromFile)) return false;
            if (string.IsNullOrEmpty(typeName)) return false;

            try
            {
                assembly = Assembly.LoadFrom(fromFile);
                if (assembly == null) return false;

                // The name must be namespace-qualified; on a miss both fields end up null, so
                // later calls return early.
                type = assembly.GetType(typeName);
                if (type == null)
                {
                    assembly = null;
                    return false;
                }

                return true;
            }
            catch
            {
                assembly = null;
                type = null;

                return false;
            }
        }

        public Object CreateInstance()
        {
            if (type == null) return null;

            try
            {
                return Activator.CreateInstance(type);
            }
            catch
            {
                return null;
            }
        }

        public Object MethodInvoke(Object obj, String methodName, params Object[] parameters)
        {
            if (type == null) return null;
            if (obj == null) return null;

            try
            {
                // Looks up by name only, so an overloaded method raises AmbiguousMatchException,
                // which is caught and returned as null, the same result as a void or
                // null-returning method.
                MethodInfo method = type.GetMethod(
                    methodName
                    );

                if (method == null) return null;

                return method.Invoke(obj, parameters);
            }
            catch
            {
                return null;
            }
        }

        public Object MethodInvokeNull(Object obj, String methodName)
        {
            // Passes one null argument, so this targets methods with a single parameter; for
            // example, Reset(object) is called with null.
            return MethodInvoke(obj, methodName, new object[]{ null });
        }

        public Boolean AddEventHandler(Object obj, String eventName, Object target, String methodName)
        {
            if (type == null || obj == null) return false;

            EventInfo eventInfo = type.GetEvent(eventName);
            if (eventInfo == null) return false;

            // Binds to an instance method named methodName on target, whose signature must match
            // the event's delegate type.
            Delegate ehandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, target, methodName); 
            if (ehandler == null) return false;

            eventInfo.AddEventHandler(obj, ehandler);

            return true;
        }

        public Boolean RemoveEventHandler(Object obj, String eventName, Object target, String methodName)
        {
            if (type == null || obj == null) return false;

            EventInfo eventInfo = type.GetEvent(eventName);
            if (eventInfo == null) return false;

            // Removal works because a fresh delegate with the same target and method compares
            // equal to the one that was added.
            Delegate ehandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, target, methodName);
            if (ehandler == null) return false;

            eventInfo.RemoveEventHandler(obj, ehandler);

            return true;
        }
    }
}
