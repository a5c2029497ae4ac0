// Stand-in for Unity's Android API. The scripts call it only when Application.platform is
// Android, which this stand-in never reports, so every member throws.
using System;

#pragma warning disable CS8981 // jvalue is the name Unity gives it

namespace UnityEngine
{
    /// <summary>
    /// This jvalue is empty in this stub, unlike Unity's, which has one field for each JNI value
    /// type, such as an int, a float or an object pointer.
    /// </summary>
    public struct jvalue
    {
    }

    public class AndroidJavaObject
    {
        internal static NotSupportedException NotOnThisPlatform()
        {
            return new NotSupportedException("Android's JNI is not available outside Android.");
        }

        public IntPtr GetRawClass()
        {
            throw NotOnThisPlatform();
        }

        public IntPtr GetRawObject()
        {
            throw NotOnThisPlatform();
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw NotOnThisPlatform();
        }

        public T GetStatic<T>(string fieldName)
        {
            throw NotOnThisPlatform();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw NotOnThisPlatform();
        }
    }

    public static class AndroidJNIHelper
    {
        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static void DeleteJNIArgArray(object[] args, jvalue[] jniArgs)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static IntPtr GetMethodID(IntPtr javaClass, string methodName)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }
    }

    public static class AndroidJNI
    {
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static IntPtr GetObjectClass(IntPtr obj)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static string CallStringMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static string GetStringUTFChars(IntPtr str)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }

        public static void DeleteLocalRef(IntPtr obj)
        {
            throw AndroidJavaObject.NotOnThisPlatform();
        }
    }
}
