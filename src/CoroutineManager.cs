using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class CoroutineManager : MonoBehaviour
{
    private static CoroutineManager instance;
    /// <summary>
    /// 코루틴을 관리할 싱글톤 인스턴스
    /// </summary>
    public static CoroutineManager Instance
    {
        get
        {
            if (object.Equals(instance, null))
            {
                instance = new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
                instance.gameObject.hideFlags = HideFlags.HideAndDontSave;
            }

            return instance;
        }
    }

    private void Awake()
    {
        //어플리케이션이 백그라운드 모드일 때 Update 진행
        Application.runInBackground = true;
    }

    /// <summary>
    /// 특정 시간이 지난 뒤 method 실행
    /// </summary>
    public static Coroutine InvokeMethod(Action method, float time)
    {
        return InvokeMethod(Instance, method, time);
    }

    /// <summary>
    /// 핸들러를 지정하는 특정 시간이 지난 뒤 method 실행
    /// </summary>
    public static Coroutine InvokeMethod(MonoBehaviour handler, Action method, float time)
    {
        IEnumerator IInvokeMethod()
        {
            yield return new WaitForSeconds(time);
            method();
        }

        return handler.StartCoroutine(IInvokeMethod());
    }

    /// <summary>
    /// 특정 프레임이 흐른 뒤 method 실행(frameCount = 1 일때, 다음 프레임)
    /// </summary>
    public static Coroutine InvokeMethodFromFrame(Action method, int frameCount = 1)
    {
        return InvokeMethodFromFrame(Instance, method, frameCount);
    }

    /// <summary>
    /// 핸들러를 지정하는 특정 프레임이 흐른 뒤 method 실행(frameCount = 1 일때, 다음 프레임)
    /// </summary>
    public static Coroutine InvokeMethodFromFrame(MonoBehaviour handler, Action method, int frameCount = 1)
    {
        IEnumerator IInvokeMethodFromFrame()
        {
            for (int i = 0; i < frameCount; i++)
                yield return new WaitForEndOfFrame();

            method();
        }

        return handler.StartCoroutine(IInvokeMethodFromFrame());
    }

    /// <summary>
    /// 특정 조건이 참이 될 때 실행
    /// </summary>
    public static Coroutine InvokeMethodWhen(Action method, Func<bool> predicate)
    {
        return InvokeMethodWhen(Instance, method, predicate);
    }

    /// <summary>
    /// 핸들러를 지정하는 특정 조건이 참이 될 때 실행
    /// </summary>
    public static Coroutine InvokeMethodWhen(MonoBehaviour handler, Action method, Func<bool> predicate)
    {
        IEnumerator IInvokeMethodWhen()
        {
            yield return new WaitUntil(predicate);
            method();
        }

        return handler.StartCoroutine(IInvokeMethodWhen());
    }

    /// <summary>
    /// 코루틴 시작
    /// </summary>
    public static Coroutine StartCoroutine(IEnumerator routine)
    {
        return StartCoroutine(Instance, routine);
    }

    /// <summary>
    /// 핸들러를 지정하는 코루틴 시작
    /// </summary>
    public static Coroutine StartCoroutine(MonoBehaviour handler, IEnumerator routine)
    {
        return handler.StartCoroutine(routine);
    }

    /// <summary>
    /// 코루틴 종료
    /// </summary>
    public static void StopCoroutine(Coroutine coroutine)
    {
        StopCoroutine(Instance, coroutine);
    }

    /// <summary>
    /// 핸들러를 지정하는 코루틴 종료
    /// </summary>
    public static void StopCoroutine(MonoBehaviour handler, Coroutine coroutine)
    {
        handler.StopCoroutine(coroutine);
    }

    /// <summary>
    /// 웹 요청 코루틴
    /// </summary>
    public static IEnumerator Request(string uri, Action<string> callback = null)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError)
            {
                Debug.LogError($"Web Error: {webRequest.error}");
            }
            else if (!object.Equals(callback, null))
            {
                string resultText = webRequest.downloadHandler.text;
                callback(resultText);
            }
        }
    }
}
