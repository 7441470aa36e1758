/*
 * Data contracts for reporting failures: an Error holds a code, a message and optional ErrorInfo
 * with the exception message, response body and stack trace lines, and an ErrorList gathers
 * several of them into one result. Every member is marked for DataContract serialization, and each
 * Append returns the same list so calls can be chained.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace TorlaRio.Core.UI
{
    [DataContract]
    public class Error
    {
        public Error(string errorCode, string message, ErrorInfo errorInfo)
        {
            ErrorCode = errorCode;
            Message = message;
            ErrorInfo = errorInfo;
        }

        [DataMember]
        public string ErrorCode { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public ErrorInfo ErrorInfo { get; set; }
    }

    [DataContract]
    public class ErrorInfo
    {
        [DataMember]
        // Message of the inner exception if any
        public string ExceptionMessage { get; set; }

        [DataMember]
        // Body of the response
        public string ResponseMessage { get; set; }

        [DataMember]
        public string[] StackTrace { get; set; }
    }

    [DataContract]
    public class ErrorList
    {
        public ErrorList()
        {
            _errors = new List<Error>();
        }

        /// <summary>
        /// Starts the list with one error; the message defaults to an empty string and the extra
        /// information to null.
        /// </summary>
        public ErrorList(string errorCode, string message = "", ErrorInfo errorInfo = null) :
            this()
        {
            Errors.Add(new Error(errorCode, message, errorInfo));
        }

        /// <summary>
        /// DataContract deserialization does not run constructors, so when reading JSON this list
        /// is built only through the Errors setter.
        /// </summary>
        private List<Error> _errors;

        [DataMember]
        public IList<Error> Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                // The setter copies the given items into a new list, so later changes to the
                // source collection do not reach this one; a null value makes the List constructor
                // throw.
                _errors = new List<Error>(value);
            }
        }

        public bool InError
        {
            get
            {
                // True as soon as any error has been added.
                return Errors.Count > 0;
            }
        }

        public ErrorList Append(string errorCode, string message, ErrorInfo errorInfo)
        {
            Errors.Add(new Error(errorCode, message, errorInfo));
            return this;
        }

        public ErrorList Append(Error error)
        {
            Errors.Add(error);
            return this;
        }

        public ErrorList Append(ErrorList errorList)
        {
            // The other list's Error objects are shared, not copied, so a change to one of them
            // shows in both lists.
            _errors.AddRange(errorList.Errors);
            return this;
        }
    }
}
