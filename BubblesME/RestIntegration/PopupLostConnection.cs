/*
 * Shows a lost-connection popup that keeps retrying a failed request until a result with a
 * connected code arrives. Init starts a coroutine that runs one attempt at a time, waiting
 * RetryFrequency real-time seconds between attempts. It then awaits a completion source that only
 * a connected result fills. The retry button joins the same in-flight attempt. Once the source is
 * filled, Init hides the popup and returns that result to its caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RestIntegration
{
    public class PopupLostConnection: MyMonoBehaviour
    {
        [SerializeField] private Button retryButton;
        [SerializeField] private TextMeshProUGUI ErrorCodeText;
        [SerializeField] private float RetryFrequency = 5;
        private Func<Task<SimpleWebResult>> RetryFunc;
        private TaskCompletionSource<SimpleWebResult> retryTaskSource;
        private Task RetryTaskInstance = null;

        public async Task<SimpleWebResult> Init(Func<Task<SimpleWebResult>> failedRequestAction, string code) {
            ErrorCodeText.text = code;
            RetryFunc = failedRequestAction;
            retryTaskSource = new TaskCompletionSource<SimpleWebResult>();
            StartCoroutine(ContinuousRetry(RetryFrequency));

            // GetRetryTask hands out this same task, so it needs Init to have run first.
            SimpleWebResult result = await retryTaskSource.Task;
            gameObject.SetActive(false);
            return result;
        }

        public Task<SimpleWebResult> GetRetryTask() {
            return retryTaskSource.Task;
        }
        

        public async void RunRetryTask() {
            retryButton.interactable = false;
            if (RetryTaskInstance == null
             || RetryTaskInstance.IsCompleted) {
                RetryTaskInstance = RetryTask();
            }
            await RetryTaskInstance;
            retryButton.interactable = true;
        }

        public async Task RetryTask() {
            SimpleWebResult result = await RetryFunc();
            // Results with a non-connected code are dropped, and the coroutine's next pass tries
            // again.
            if (retryTaskSource != null
             && !retryTaskSource.Task.IsCompleted
             && CAPI.IsConnected(result.Code)) {
                retryTaskSource.TrySetResult(result);
            }
        }

        IEnumerator ContinuousRetry(float retryFrequency) {
            while (retryTaskSource != null && !retryTaskSource.Task.IsCompleted) {
                if (RetryTaskInstance == null || RetryTaskInstance.IsCompleted) {
                    RetryTaskInstance = RetryTask();
                }
                yield return new WaitUntil(() => RetryTaskInstance.IsCompleted);
                // Example: with the default 5 and an attempt taking 2 seconds, attempts start
                // about 7 seconds apart; real-time waiting ignores Time.timeScale.
                yield return new WaitForSecondsRealtime(retryFrequency);
            }
        }
    }
}
