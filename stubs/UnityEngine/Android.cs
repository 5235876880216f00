// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaProxy) and for the
// device's Java side: the game's activity, the one Java class here, which answers the scripts' calls.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)Invoke(methodName, args);
        }

        private object Invoke(string methodName, object[] args)
        {
            MethodInfo method = GetType().GetMethod(methodName);
            if (method == null)
            {
                throw new MissingMethodException(GetType().Name, methodName);
            }
            return method.Invoke(this, args);
        }
    }

    // Every class name finds its statics on the activity stand-in.
    public class AndroidJavaClass : AndroidJavaObject
    {
        public readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            return (T)typeof(UnityPlayerActivity).GetField(fieldName).GetValue(null);
        }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            GetType().GetMethod(methodName).Invoke(this, args);
            return null;
        }
    }

    public class UnityPlayerActivity : AndroidJavaObject
    {
        public const int BUTTON_POSITIVE = -1, BUTTON_NEGATIVE = -2;

        public static UnityPlayerActivity myActivity = new UnityPlayerActivity();

        public string packageName = "com.example.game";
        public string deviceId = Environment.MachineName;
        public int netState = 1;   // 0 none, 1 Wi-Fi, 2 mobile
        public string dialogMessage;   // the native dialog on screen, null when there is none
        private AndroidJavaProxy m_dialogListener;

        public string getPackageName()
        {
            return packageName;
        }

        public string GetDeviceID()
        {
            return deviceId;
        }

        public int GetNetState()
        {
            return netState;
        }

        // A message ending in _OK_CANCEL gets OK and Cancel; any other, one button.
        public void OpenDialog(string title, string message, AndroidJavaProxy listener)
        {
            dialogMessage = message;
            m_dialogListener = listener;
        }

        // The user presses OK or Cancel; false when there is no such button.
        public bool AnswerDialog(bool ok)
        {
            if (dialogMessage == null || (!ok && !dialogMessage.EndsWith("_OK_CANCEL")))
            {
                return false;
            }
            AndroidJavaProxy listener = m_dialogListener;
            dialogMessage = null;
            m_dialogListener = null;
            listener.Invoke("onClick", new object[] { null, ok ? BUTTON_POSITIVE : BUTTON_NEGATIVE });
            return true;
        }

        public void Exit()
        {
            Player.ended = "Exit";
        }
    }
}
