/*
 * Wraps a service result of type T with a success flag, a message, a numeric status code and lists
 * of errors and key messages.
 */
using DranoZo.Models;
using System.Collections.Generic;

namespace DranoZo.ViewModels
{
    public class ResponseViewModel<T>
    {
        /// <summary>
        /// A new response starts as unsuccessful, with code 200, an empty message, default T and an
        /// empty Errors list; KeyMessage stays null.
        /// </summary>
        public ResponseViewModel()
        {
            Status = false;
            Message = "";
            Result = default(T);
            Errors = new List<Error>();
            StatusCode = 200;
        }
        public bool Status { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
        public int StatusCode { get; set; }
        public List<Error> Errors { get; set; }
        public List<ResponseMessage> KeyMessage { get; set; }
    }
}
