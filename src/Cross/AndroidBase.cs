using UnityEngine;

namespace Cross
{
    /// <summary>
    /// Androidのネイティブクラスを呼ぶ基底。Android以外ではJavaObjectがないので呼ばない
    /// </summary>
    public abstract class AndroidBase <T> where T : AndroidBase <T>, new()
    {
        /// <summary>
        /// AndroidのJavaObjectのクラス名
        /// </summary>
        protected abstract string ClassName { get; }

        private static readonly T instance = new T();

        /// <summary>
        /// trueならJavaを呼ばない
        /// </summary>
        public static bool Skip { get; set; }

        /// <summary>
        /// JavaObjectがあるかどうか
        /// </summary>
        protected static bool ExistAndroidJavaObject
        {
            get
            {
#if UNITY_ANDROID && !UNITY_EDITOR
                return true;
#else
                return false;
#endif
            }
        }

        /// <summary>
        /// ClassNameのstaticメソッドを呼ぶ
        /// </summary>
        protected static R CallStatic <R>(string methodName, params object[] args)
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            using (var javaClass = new AndroidJavaClass(instance.ClassName))
            {
                return javaClass.CallStatic<R>(methodName, args);
            }
#else
            return default(R);
#endif
        }
    }
}
