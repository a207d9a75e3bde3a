using System.Collections.Generic;

namespace dratania.Models.NetWorker
{
    /// <summary>
    /// Describes a request: its method, whether it has a string body, a file or form parameters,
    /// and its headers.
    /// </summary>
    public class HttpWorkerRequest
    {
        /// <summary>
        /// A plain GET with no body, file or parameters.
        /// </summary>
        public static HttpWorkerRequest CreateGetMethodRequest()
        {
            return new HttpWorkerRequest();
        }

        public static HttpWorkerRequest CreatePostStringRequest(string postBody)
        {
            // A POST whose payload is the given string, sent as the body.
            return new HttpWorkerRequest(Method.Post, true, false, false, postBody);
        }

        public static HttpWorkerRequest CreatePostStringRequest()
        {
            // A POST marked as having a body, but the body is the empty string.
            return new HttpWorkerRequest(Method.Post, true, false, false, string.Empty);
        }
        public static HttpWorkerRequest CreatePostImageRequest(byte[] imageBytes, string imageParameterName, List<HttpParameter> parameters)
        {
            // HasBody is false because the payload is the image bytes, sent under
            // imageParameterName. HasParameters is also false, so whether parameters is used depends
            // on the sender.
            return new HttpWorkerRequest(Method.Post, false, true, false, imageBytes, imageParameterName, parameters);
        }

        public HttpWorkerRequest()
        {
            this.Method = Method.Get;
            this.HasBody = false;
            this.HasFiles = false;
            this.HasParameters = false;
            // Headers is always created by a constructor, so AddHeader never meets a null list.
            this.Headers = new List<HttpHeader>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpWorkerRequest"/> class.
        /// </summary>
        /// <param name="method">
        /// The method.
        /// </param>
        public HttpWorkerRequest(Method method)
        {
            // Only Method and Headers are set; the flags stay false and Parameters, RequestBody
            // and FileBody stay null.
            this.Method = method;
            this.Headers = new List<HttpHeader>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpWorkerRequest"/> class.
        /// </summary>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="hasBody">
        /// The has body.
        /// </param>
        /// <param name="hasFiles">
        /// The has files.
        /// </param>
        /// <param name="hasParameters">
        /// The has parameters.
        /// </param>
        public HttpWorkerRequest(Method method, bool hasBody, bool hasFiles, bool hasParameters)
            : this(method)
        {
            this.HasParameters = hasParameters;
            this.HasFiles = hasFiles;
            this.HasBody = hasBody;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpWorkerRequest"/> class.
        /// </summary>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="hasBody">
        /// The has body.
        /// </param>
        /// <param name="hasFiles">
        /// The has files.
        /// </param>
        /// <param name="hasParameters">
        /// The has parameters.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        public HttpWorkerRequest(Method method, bool hasBody, bool hasFiles, bool hasParameters, List<HttpParameter> parameter)
            : this(method, hasBody, hasFiles, hasParameters)
        {
            this.Parameters = parameter;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpWorkerRequest"/> class.
        /// </summary>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="hasBody">
        /// The has body.
        /// </param>
        /// <param name="hasFiles">
        /// The has files.
        /// </param>
        /// <param name="hasParameters">
        /// The has parameters.
        /// </param>
        /// <param name="body">
        /// The body.
        /// </param>
        public HttpWorkerRequest(Method method, bool hasBody, bool hasFiles, bool hasParameters, string body)
            : this(method, hasBody, hasFiles, hasParameters)
        {
            this.RequestBody = body;
        }
        public HttpWorkerRequest(Method method, bool hasBody,
            bool hasFiles, bool hasParameters,
            byte[] imageBytes, List<HttpParameter> parameters)
            : this(method, hasBody, hasFiles, hasParameters)
        {

            this.FileBody = imageBytes;
            this.Parameters = parameters;
        }
        public HttpWorkerRequest(Method method, bool hasBody,
            bool hasFiles, bool hasParameters,
            byte[] imageBytes, string fileParameterName,
            List<HttpParameter> parameters)
            : this(method, hasBody, hasFiles, hasParameters)
        {

            // The byte array and parameter list are stored as given, so later changes by the
            // caller are seen by this request.
            this.FileBody = imageBytes;
            this.Parameters = parameters;
            this.FileParameterName = fileParameterName;
        }
        /// <summary>
        /// The add header.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddHeader(string name, string value)
        {
            this.Headers.Add(new HttpHeader() { Name = name, Value = value });
        }

        /// <summary>
        /// Gets Headers.
        /// </summary>
        public IList<HttpHeader> Headers { get; private set; }

        /// <summary>
        /// Gets Method.
        /// </summary>
        public Method Method { get; private set; }

        /// <summary>
        /// Gets a value indicating whether HasBody.
        /// </summary>
        public bool HasBody { get; private set; }

        /// <summary>
        /// Gets a value indicating whether HasFiles.
        /// </summary>
        public bool HasFiles { get; private set; }

        /// <summary>
        /// Gets a value indicating whether HasParameters.
        /// </summary>
        public bool HasParameters { get; private set; }

        /// <summary>
        /// Gets Parameters.
        /// </summary>
        public IList<HttpParameter> Parameters { get; private set; }

        /// <summary>
        /// Gets or sets RequestBody.
        /// </summary>
        public string RequestBody { get; set; }

        /// <summary>
        /// Gets FileBody.
        /// </summary>
        public byte[] FileBody { get; private set; }

        /// <summary>
        /// Gets FileParameterName.
        /// </summary>
        public string FileParameterName { get; private set; }
    }
}
