// Stand-in for Unity's AndroidJavaObject/AndroidJavaClass: there is no Java runtime, so each construction,
// call and static field read is recorded (Engine.Recorded) and printed; object results are further stand-ins.
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private readonly string description;

        public AndroidJavaObject(string className, params object[] args)
        {
            description = className;
            Engine.Record("[Android] new " + className + "(" + Join(args) + ")");
        }

        internal AndroidJavaObject(string description, bool known)
        {
            this.description = description;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Result<ReturnType>(Invoke(methodName, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Result<ReturnType>(Invoke(methodName, args));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            string field = description + "." + fieldName;
            Engine.Record("[Android] " + field);
            // A string field gives its own path text, not a Java value.
            return typeof(FieldType) == typeof(string) ? (FieldType)(object)field : Result<FieldType>(field);
        }

        public override string ToString()
        {
            return description;
        }

        private string Invoke(string methodName, object[] args)
        {
            string call = description + "." + methodName + "(" + Join(args) + ")";
            Engine.Record("[Android] " + call);
            return call;
        }

        /// <summary>
        /// Only AndroidJavaObject results are built; any other return type gives its default (0,
        /// false, null), while Unity returns what Java returned.
        /// </summary>
        private static T Result<T>(string description)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(description, true) : default(T);
        }

        private static string Join(object[] args)
        {
            return string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
        }
    }
}
