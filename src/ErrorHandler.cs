using UnityEngine;
using System.IO;
using System;

public class ErrorHandler : MonoBehaviour
{
    void Awake()
    {
        Debug.unityLogger.logHandler = new ExceptionHandler(Debug.unityLogger.logHandler);
    }

    public class ExceptionHandler : ILogHandler
    {
        //원래 핸들러를 담아둡니다.
        private ILogHandler defaultLogHandler;


        public ExceptionHandler(ILogHandler defaultLogHandler)
        {
            this.defaultLogHandler = defaultLogHandler;
        }

        /// <summary>
        /// Exception 감지 이벤트
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="context"></param>
        public void LogException(Exception exception, UnityEngine.Object context)
        {
            //이후 메시지를 출력할 때엔 원래 핸들러로 로그를 출력하고, 다시 여기로 돌아옵니다.
            Debug.unityLogger.logHandler = defaultLogHandler;
            Debug.LogException(exception);
            //로그 핸들러를 원상복구 시킵니다.
            Debug.unityLogger.logHandler = this;
            WriteException(exception);
        }

        //Exception 이 아닌 에러는 원래 로그핸들러로 출력합니다.
        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
        {
            Debug.unityLogger.logHandler = defaultLogHandler;
            Debug.LogFormat(logType, LogOption.None, context, format, args);
            Debug.unityLogger.logHandler = this;
        }

        /// <summary>
        /// Exception 텍스트 파일로 작성
        /// </summary>
        /// <param name="e"></param>
        public void WriteException(Exception e)
        {
            if (!Directory.Exists("Exceptions"))
                Directory.CreateDirectory("Exceptions");

            int i = 1;
            while (File.Exists(string.Format("Exceptions/Exception {0}", i)))
                i++;

            File.WriteAllText(string.Format("Exceptions/Exception {0}", i), e.ToString());
        }
    }
}
