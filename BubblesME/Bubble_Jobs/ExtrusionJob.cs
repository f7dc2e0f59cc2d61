/*
 * Runs a Unity job that POSTs raw image bytes as a JPEG request body to the URL held in
 * EndpointURL, then writes the response text and HTTP status back into native arrays. Before
 * scheduling, the caller must put the capacity of ResponseContent into ResponseLengthandCode[0].
 * After Execute, slot 0 holds the full response length, which may exceed that capacity, and slot 1
 * holds the status code.
 */
using System;
using Unity.Jobs;
using Unity.Collections;
using RestSharp;

namespace Bubble_Jobs
{
    public struct ExtrusionJob : IJob
    {
        [ReadOnly] public NativeArray<byte> ImageData;
        [ReadOnly] public NativeArray<char> EndpointURL;
        public NativeArray<char> ResponseContent;
        public NativeArray<int> ResponseLengthandCode; //0- Response Length, 1- Response Code
        
        public void Execute()
        {
            byte[] imagedata=ImageData.ToArray();
            
           var client = new RestClient(new string(EndpointURL.ToArray()));
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type","image/jpeg");
            request.AddParameter("image/jpeg", imagedata, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            
            char[] responsecontentarray=response.Content.ToCharArray();
            // Buffer sized to the caller's capacity. Content longer than that is truncated.
            // CopyFrom needs ResponseContent to have exactly this length.
            char[] temp_response=new char[ResponseLengthandCode[0]];
            
            Array.Copy(responsecontentarray,temp_response,Math.Min(responsecontentarray.Length,temp_response.Length));
            
            // Slot 0 is read as the buffer capacity above, so it must only be overwritten after
            // temp_response is allocated. A value larger than the capacity tells the caller the
            // copied text was cut short.
            ResponseLengthandCode[0]=responsecontentarray.Length;
            ResponseLengthandCode[1]=(int)response.StatusCode;
            ResponseContent.CopyFrom(temp_response);
            
        }
    }
}
