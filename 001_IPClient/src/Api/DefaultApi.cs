/*
 * Maps each gateway endpoint to four public methods, which differ only in whether they block and
 * whether they unwrap the body. The blocking forms wait on the task forms through Sync. The
 * unwrapping forms strip the ApiResponse through Data. The void forms drop the result but still
 * surface errors. CallAsync builds a RestSharp request from the Configuration's default headers,
 * the non-null query pairs and an optional JSON body, then runs it on the Configuration's lazily
 * built RestClient. It hands the raw answer to ExceptionFactory and converts the body according to
 * the requested type. Configuration and ExceptionFactory are read at each call, so replacing
 * either affects every later request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IPClient.Client;
using IPClient.Model;
using Newtonsoft.Json;
using RestSharp;

namespace IPClient.Api
{
    /// <summary>
    /// The REST client of the gateway. Every operation runs through CallAsync: the synchronous forms
    /// wait for the asynchronous ones, and the forms without HttpInfo return only the data.
    /// Paths are relative to the configured base path; the Users* and ShippingProviders* operations
    /// sit under /postbox.
    /// </summary>
    public class DefaultApi : IDefaultApi
    {
        /// <summary>
        /// Each instance owns a fresh Configuration, so two DefaultApi objects built from the same
        /// base path share no headers, credentials or RestClient.
        /// </summary>
        public DefaultApi(string basePath)
        {
            // The ApiClient does not exist yet at this point, so the BasePath setter only stores
            // the string; the RestClient is created from it on first use, by CallAsync or
            // GetBasePath.
            Configuration = new Configuration { BasePath = basePath };
            // The static default delegate is copied into a settable property. If it is set to
            // null, CallAsync skips the check entirely, and an error answer such as a 500 is then
            // parsed as if it were data.
            ExceptionFactory = Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Replacing the Configuration swaps the base path, default headers and RestClient for all
        /// later calls, but leaves ExceptionFactory as it was.
        /// </summary>
        public Configuration Configuration { get; set; }

        public ExceptionFactory ExceptionFactory { get; set; }

        public string GetBasePath() => Configuration.ApiClient.RestClient.BaseUrl?.ToString();

        public SuccessResponse IpclientAccountResetPasswordPost(string eMail) => IpclientAccountResetPasswordPostWithHttpInfo(eMail).Data;
        public ApiResponse<SuccessResponse> IpclientAccountResetPasswordPostWithHttpInfo(string eMail) => Sync(IpclientAccountResetPasswordPostAsyncWithHttpInfo(eMail));
        public Task<SuccessResponse> IpclientAccountResetPasswordPostAsync(string eMail) => Data(IpclientAccountResetPasswordPostAsyncWithHttpInfo(eMail));
        /// <summary>
        /// The address travels as a query parameter rather than a body (body is null), so eMail
        /// "a@b" yields POST /ipclient/account/resetPassword?eMail=a%40b after RestSharp's
        /// encoding. A null address drops the parameter entirely.
        /// </summary>
        public Task<ApiResponse<SuccessResponse>> IpclientAccountResetPasswordPostAsyncWithHttpInfo(string eMail) =>
            CallAsync<SuccessResponse>(nameof(IpclientAccountResetPasswordPost), Method.POST, "/ipclient/account/resetPassword", null, ("eMail", eMail));

        public SuccessResponse IpclientAccountUpdatePasswordPost(string userName, string token, string password) => IpclientAccountUpdatePasswordPostWithHttpInfo(userName, token, password).Data;
        public ApiResponse<SuccessResponse> IpclientAccountUpdatePasswordPostWithHttpInfo(string userName, string token, string password) => Sync(IpclientAccountUpdatePasswordPostAsyncWithHttpInfo(userName, token, password));
        public Task<SuccessResponse> IpclientAccountUpdatePasswordPostAsync(string userName, string token, string password) => Data(IpclientAccountUpdatePasswordPostAsyncWithHttpInfo(userName, token, password));
        /// <summary>
        /// All three values go into the query string, and any that are null are omitted instead of
        /// being sent empty.
        /// </summary>
        public Task<ApiResponse<SuccessResponse>> IpclientAccountUpdatePasswordPostAsyncWithHttpInfo(string userName, string token, string password) =>
            CallAsync<SuccessResponse>(nameof(IpclientAccountUpdatePasswordPost), Method.POST, "/ipclient/account/updatePassword", null, ("userName", userName), ("token", token), ("password", password));

        /// <summary>
        /// The void form discards the ApiResponse, but Sync still rethrows whatever
        /// ExceptionFactory produced.
        /// </summary>
        public void IpclientCallLogDelete(CallLogDeleteRequest id) => IpclientCallLogDeleteWithHttpInfo(id);
        public ApiResponse<Object> IpclientCallLogDeleteWithHttpInfo(CallLogDeleteRequest id) => Sync(IpclientCallLogDeleteAsyncWithHttpInfo(id));
        /// <summary>
        /// The ApiResponse task is returned as a plain Task without going through Data, so awaiting
        /// it only waits for completion and propagates errors.
        /// </summary>
        public Task IpclientCallLogDeleteAsync(CallLogDeleteRequest id) => IpclientCallLogDeleteAsyncWithHttpInfo(id);
        /// <summary>
        /// This is a DELETE carrying a JSON body; with Object as T, CallAsync returns null data
        /// whatever the server sends.
        /// </summary>
        public Task<ApiResponse<Object>> IpclientCallLogDeleteAsyncWithHttpInfo(CallLogDeleteRequest id) =>
            CallAsync<Object>(nameof(IpclientCallLogDelete), Method.DELETE, "/ipclient/callLog", id);

        public CallLogResponse IpclientCallLogGet(int? pageSize = null, int? page = null) => IpclientCallLogGetWithHttpInfo(pageSize, page).Data;
        public ApiResponse<CallLogResponse> IpclientCallLogGetWithHttpInfo(int? pageSize = null, int? page = null) => Sync(IpclientCallLogGetAsyncWithHttpInfo(pageSize, page));
        public Task<CallLogResponse> IpclientCallLogGetAsync(int? pageSize = null, int? page = null) => Data(IpclientCallLogGetAsyncWithHttpInfo(pageSize, page));
        /// <summary>
        /// Both paging values are optional. pageSize 20 with page null sends only ?pageSize=20,
        /// because CallAsync filters out null values.
        /// </summary>
        public Task<ApiResponse<CallLogResponse>> IpclientCallLogGetAsyncWithHttpInfo(int? pageSize = null, int? page = null) =>
            CallAsync<CallLogResponse>(nameof(IpclientCallLogGet), Method.GET, "/ipclient/callLog", null, ("pageSize", pageSize), ("page", page));

        public void IpclientCallLogPost(CallLogUpdateRequest id) => IpclientCallLogPostWithHttpInfo(id);
        public ApiResponse<Object> IpclientCallLogPostWithHttpInfo(CallLogUpdateRequest id) => Sync(IpclientCallLogPostAsyncWithHttpInfo(id));
        public Task IpclientCallLogPostAsync(CallLogUpdateRequest id) => IpclientCallLogPostAsyncWithHttpInfo(id);
        public Task<ApiResponse<Object>> IpclientCallLogPostAsyncWithHttpInfo(CallLogUpdateRequest id) =>
            CallAsync<Object>(nameof(IpclientCallLogPost), Method.POST, "/ipclient/callLog", id);

        public void IpclientCameraActivatePost(ActivateCameraRequest trigger) => IpclientCameraActivatePostWithHttpInfo(trigger);
        public ApiResponse<Object> IpclientCameraActivatePostWithHttpInfo(ActivateCameraRequest trigger) => Sync(IpclientCameraActivatePostAsyncWithHttpInfo(trigger));
        public Task IpclientCameraActivatePostAsync(ActivateCameraRequest trigger) => IpclientCameraActivatePostAsyncWithHttpInfo(trigger);
        /// <summary>
        /// The request object is serialized as the JSON body; a null trigger sends no body at all.
        /// </summary>
        public Task<ApiResponse<Object>> IpclientCameraActivatePostAsyncWithHttpInfo(ActivateCameraRequest trigger) =>
            CallAsync<Object>(nameof(IpclientCameraActivatePost), Method.POST, "/ipclient/camera/activate", trigger);

        public CameraResponse IpclientCameraGet() => IpclientCameraGetWithHttpInfo().Data;
        public ApiResponse<CameraResponse> IpclientCameraGetWithHttpInfo() => Sync(IpclientCameraGetAsyncWithHttpInfo());
        public Task<CameraResponse> IpclientCameraGetAsync() => Data(IpclientCameraGetAsyncWithHttpInfo());
        public Task<ApiResponse<CameraResponse>> IpclientCameraGetAsyncWithHttpInfo() =>
            CallAsync<CameraResponse>(nameof(IpclientCameraGet), Method.GET, "/ipclient/camera");

        public CreateAccountResponse IpclientDemoCreateAccountPost(CreateAccountRequest guid) => IpclientDemoCreateAccountPostWithHttpInfo(guid).Data;
        public ApiResponse<CreateAccountResponse> IpclientDemoCreateAccountPostWithHttpInfo(CreateAccountRequest guid) => Sync(IpclientDemoCreateAccountPostAsyncWithHttpInfo(guid));
        public Task<CreateAccountResponse> IpclientDemoCreateAccountPostAsync(CreateAccountRequest guid) => Data(IpclientDemoCreateAccountPostAsyncWithHttpInfo(guid));
        public Task<ApiResponse<CreateAccountResponse>> IpclientDemoCreateAccountPostAsyncWithHttpInfo(CreateAccountRequest guid) =>
            CallAsync<CreateAccountResponse>(nameof(IpclientDemoCreateAccountPost), Method.POST, "/ipclient/demo/createAccount", guid);

        public SuccessResponse IpclientDemoRequestCallPost(RequestCallRequest delay) => IpclientDemoRequestCallPostWithHttpInfo(delay).Data;
        public ApiResponse<SuccessResponse> IpclientDemoRequestCallPostWithHttpInfo(RequestCallRequest delay) => Sync(IpclientDemoRequestCallPostAsyncWithHttpInfo(delay));
        public Task<SuccessResponse> IpclientDemoRequestCallPostAsync(RequestCallRequest delay) => Data(IpclientDemoRequestCallPostAsyncWithHttpInfo(delay));
        public Task<ApiResponse<SuccessResponse>> IpclientDemoRequestCallPostAsyncWithHttpInfo(RequestCallRequest delay) =>
            CallAsync<SuccessResponse>(nameof(IpclientDemoRequestCallPost), Method.POST, "/ipclient/demo/requestCall", delay);

        public DoorstationResponse IpclientDoorstationGet() => IpclientDoorstationGetWithHttpInfo().Data;
        public ApiResponse<DoorstationResponse> IpclientDoorstationGetWithHttpInfo() => Sync(IpclientDoorstationGetAsyncWithHttpInfo());
        public Task<DoorstationResponse> IpclientDoorstationGetAsync() => Data(IpclientDoorstationGetAsyncWithHttpInfo());
        public Task<ApiResponse<DoorstationResponse>> IpclientDoorstationGetAsyncWithHttpInfo() =>
            CallAsync<DoorstationResponse>(nameof(IpclientDoorstationGet), Method.GET, "/ipclient/doorstation");

        /// <summary>
        /// The Stream forms return a MemoryStream over the fully buffered response bytes, not a
        /// live network stream.
        /// </summary>
        public Stream IpclientEarlyMediaPost(EarlyMediaRequest earlyMedia) => IpclientEarlyMediaPostWithHttpInfo(earlyMedia).Data;
        public ApiResponse<Stream> IpclientEarlyMediaPostWithHttpInfo(EarlyMediaRequest earlyMedia) => Sync(IpclientEarlyMediaPostAsyncWithHttpInfo(earlyMedia));
        public Task<Stream> IpclientEarlyMediaPostAsync(EarlyMediaRequest earlyMedia) => Data(IpclientEarlyMediaPostAsyncWithHttpInfo(earlyMedia));
        /// <summary>
        /// The request object goes out as JSON, while the answer is read as raw bytes by the Stream
        /// branch of CallAsync.
        /// </summary>
        public Task<ApiResponse<Stream>> IpclientEarlyMediaPostAsyncWithHttpInfo(EarlyMediaRequest earlyMedia) =>
            CallAsync<Stream>(nameof(IpclientEarlyMediaPost), Method.POST, "/ipclient/earlyMedia", earlyMedia);

        public FeatureResponse IpclientFeatureGet() => IpclientFeatureGetWithHttpInfo().Data;
        public ApiResponse<FeatureResponse> IpclientFeatureGetWithHttpInfo() => Sync(IpclientFeatureGetAsyncWithHttpInfo());
        public Task<FeatureResponse> IpclientFeatureGetAsync() => Data(IpclientFeatureGetAsyncWithHttpInfo());
        public Task<ApiResponse<FeatureResponse>> IpclientFeatureGetAsyncWithHttpInfo() =>
            CallAsync<FeatureResponse>(nameof(IpclientFeatureGet), Method.GET, "/ipclient/feature");

        public Stream IpclientLogGet() => IpclientLogGetWithHttpInfo().Data;
        public ApiResponse<Stream> IpclientLogGetWithHttpInfo() => Sync(IpclientLogGetAsyncWithHttpInfo());
        public Task<Stream> IpclientLogGetAsync() => Data(IpclientLogGetAsyncWithHttpInfo());
        public Task<ApiResponse<Stream>> IpclientLogGetAsyncWithHttpInfo() =>
            CallAsync<Stream>(nameof(IpclientLogGet), Method.GET, "/ipclient/log");

        public IpClientMessageResponse IpclientMessageGet() => IpclientMessageGetWithHttpInfo().Data;
        public ApiResponse<IpClientMessageResponse> IpclientMessageGetWithHttpInfo() => Sync(IpclientMessageGetAsyncWithHttpInfo());
        public Task<IpClientMessageResponse> IpclientMessageGetAsync() => Data(IpclientMessageGetAsyncWithHttpInfo());
        public Task<ApiResponse<IpClientMessageResponse>> IpclientMessageGetAsyncWithHttpInfo() =>
            CallAsync<IpClientMessageResponse>(nameof(IpclientMessageGet), Method.GET, "/ipclient/message");

        /// <summary>
        /// The default null means the POST goes out with no body, not with the JSON literal null,
        /// because CallAsync adds a body only when one is given.
        /// </summary>
        public void IpclientNotificationInfoPost(NotificationInfoRequest info = null) => IpclientNotificationInfoPostWithHttpInfo(info);
        public ApiResponse<Object> IpclientNotificationInfoPostWithHttpInfo(NotificationInfoRequest info = null) => Sync(IpclientNotificationInfoPostAsyncWithHttpInfo(info));
        public Task IpclientNotificationInfoPostAsync(NotificationInfoRequest info = null) => IpclientNotificationInfoPostAsyncWithHttpInfo(info);
        public Task<ApiResponse<Object>> IpclientNotificationInfoPostAsyncWithHttpInfo(NotificationInfoRequest info = null) =>
            CallAsync<Object>(nameof(IpclientNotificationInfoPost), Method.POST, "/ipclient/notificationInfo", info);

        public void IpclientNotificationReceivedPost(NotificationReceivedRequest info = null) => IpclientNotificationReceivedPostWithHttpInfo(info);
        public ApiResponse<Object> IpclientNotificationReceivedPostWithHttpInfo(NotificationReceivedRequest info = null) => Sync(IpclientNotificationReceivedPostAsyncWithHttpInfo(info));
        public Task IpclientNotificationReceivedPostAsync(NotificationReceivedRequest info = null) => IpclientNotificationReceivedPostAsyncWithHttpInfo(info);
        public Task<ApiResponse<Object>> IpclientNotificationReceivedPostAsyncWithHttpInfo(NotificationReceivedRequest info = null) =>
            CallAsync<Object>(nameof(IpclientNotificationReceivedPost), Method.POST, "/ipclient/notificationReceived", info);

        public NotificationStatusReponse IpclientNotificationStatusGet() => IpclientNotificationStatusGetWithHttpInfo().Data;
        public ApiResponse<NotificationStatusReponse> IpclientNotificationStatusGetWithHttpInfo() => Sync(IpclientNotificationStatusGetAsyncWithHttpInfo());
        public Task<NotificationStatusReponse> IpclientNotificationStatusGetAsync() => Data(IpclientNotificationStatusGetAsyncWithHttpInfo());
        public Task<ApiResponse<NotificationStatusReponse>> IpclientNotificationStatusGetAsyncWithHttpInfo() =>
            CallAsync<NotificationStatusReponse>(nameof(IpclientNotificationStatusGet), Method.GET, "/ipclient/notificationStatus");

        public Stream IpclientPictureGet(string name = null) => IpclientPictureGetWithHttpInfo(name).Data;
        public ApiResponse<Stream> IpclientPictureGetWithHttpInfo(string name = null) => Sync(IpclientPictureGetAsyncWithHttpInfo(name));
        public Task<Stream> IpclientPictureGetAsync(string name = null) => Data(IpclientPictureGetAsyncWithHttpInfo(name));
        /// <summary>
        /// Without a name the query parameter is left out, giving plain GET /ipclient/picture.
        /// </summary>
        public Task<ApiResponse<Stream>> IpclientPictureGetAsyncWithHttpInfo(string name = null) =>
            CallAsync<Stream>(nameof(IpclientPictureGet), Method.GET, "/ipclient/picture", null, ("name", name));

        public IpClientStatusResponse IpclientStatusGet() => IpclientStatusGetWithHttpInfo().Data;
        public ApiResponse<IpClientStatusResponse> IpclientStatusGetWithHttpInfo() => Sync(IpclientStatusGetAsyncWithHttpInfo());
        public Task<IpClientStatusResponse> IpclientStatusGetAsync() => Data(IpclientStatusGetAsyncWithHttpInfo());
        public Task<ApiResponse<IpClientStatusResponse>> IpclientStatusGetAsyncWithHttpInfo() =>
            CallAsync<IpClientStatusResponse>(nameof(IpclientStatusGet), Method.GET, "/ipclient/status");

        public IpClientTriggerResponse IpclientTriggerGet() => IpclientTriggerGetWithHttpInfo().Data;
        public ApiResponse<IpClientTriggerResponse> IpclientTriggerGetWithHttpInfo() => Sync(IpclientTriggerGetAsyncWithHttpInfo());
        public Task<IpClientTriggerResponse> IpclientTriggerGetAsync() => Data(IpclientTriggerGetAsyncWithHttpInfo());
        public Task<ApiResponse<IpClientTriggerResponse>> IpclientTriggerGetAsyncWithHttpInfo() =>
            CallAsync<IpClientTriggerResponse>(nameof(IpclientTriggerGet), Method.GET, "/ipclient/trigger");

        public void IpclientTriggerPost(TriggerRequest trigger) => IpclientTriggerPostWithHttpInfo(trigger);
        public ApiResponse<Object> IpclientTriggerPostWithHttpInfo(TriggerRequest trigger) => Sync(IpclientTriggerPostAsyncWithHttpInfo(trigger));
        public Task IpclientTriggerPostAsync(TriggerRequest trigger) => IpclientTriggerPostAsyncWithHttpInfo(trigger);
        public Task<ApiResponse<Object>> IpclientTriggerPostAsyncWithHttpInfo(TriggerRequest trigger) =>
            CallAsync<Object>(nameof(IpclientTriggerPost), Method.POST, "/ipclient/trigger", trigger);

        public StatusResponse StatusGet() => StatusGetWithHttpInfo().Data;
        public ApiResponse<StatusResponse> StatusGetWithHttpInfo() => Sync(StatusGetAsyncWithHttpInfo());
        public Task<StatusResponse> StatusGetAsync() => Data(StatusGetAsyncWithHttpInfo());
        /// <summary>
        /// This path sits directly under the base path, outside the /ipclient prefix used by most
        /// operations.
        /// </summary>
        public Task<ApiResponse<StatusResponse>> StatusGetAsyncWithHttpInfo() =>
            CallAsync<StatusResponse>(nameof(StatusGet), Method.GET, "/status");

        public List<ShippingProvider> ShippingProvidersGet() => ShippingProvidersGetWithHttpInfo().Data;
        public ApiResponse<List<ShippingProvider>> ShippingProvidersGetWithHttpInfo() => Sync(ShippingProvidersGetAsyncWithHttpInfo());
        public Task<List<ShippingProvider>> ShippingProvidersGetAsync() => Data(ShippingProvidersGetAsyncWithHttpInfo());
        public Task<ApiResponse<List<ShippingProvider>>> ShippingProvidersGetAsyncWithHttpInfo() =>
            CallAsync<List<ShippingProvider>>(nameof(ShippingProvidersGet), Method.GET, "/postbox/shippingProviders");

        public void UsersCurrentDelivererDelivererIdDelete(int? delivererId) => UsersCurrentDelivererDelivererIdDeleteWithHttpInfo(delivererId);
        public ApiResponse<Object> UsersCurrentDelivererDelivererIdDeleteWithHttpInfo(int? delivererId) => Sync(UsersCurrentDelivererDelivererIdDeleteAsyncWithHttpInfo(delivererId));
        public Task UsersCurrentDelivererDelivererIdDeleteAsync(int? delivererId) => UsersCurrentDelivererDelivererIdDeleteAsyncWithHttpInfo(delivererId);
        /// <summary>
        /// The id is joined into the path by string concatenation. A null delivererId concatenates
        /// as an empty string, giving ".../deliverer/".
        /// </summary>
        public Task<ApiResponse<Object>> UsersCurrentDelivererDelivererIdDeleteAsyncWithHttpInfo(int? delivererId) =>
            CallAsync<Object>(nameof(UsersCurrentDelivererDelivererIdDelete), Method.DELETE, "/postbox/users/current/deliverer/" + delivererId);

        public Deliverer UsersCurrentDelivererDelivererIdDeliveryPinPost(int? delivererId) => UsersCurrentDelivererDelivererIdDeliveryPinPostWithHttpInfo(delivererId).Data;
        public ApiResponse<Deliverer> UsersCurrentDelivererDelivererIdDeliveryPinPostWithHttpInfo(int? delivererId) => Sync(UsersCurrentDelivererDelivererIdDeliveryPinPostAsyncWithHttpInfo(delivererId));
        public Task<Deliverer> UsersCurrentDelivererDelivererIdDeliveryPinPostAsync(int? delivererId) => Data(UsersCurrentDelivererDelivererIdDeliveryPinPostAsyncWithHttpInfo(delivererId));
        /// <summary>
        /// A POST with no body and no query; only the id in the path selects the deliverer.
        /// </summary>
        public Task<ApiResponse<Deliverer>> UsersCurrentDelivererDelivererIdDeliveryPinPostAsyncWithHttpInfo(int? delivererId) =>
            CallAsync<Deliverer>(nameof(UsersCurrentDelivererDelivererIdDeliveryPinPost), Method.POST, "/postbox/users/current/deliverer/" + delivererId + "/deliveryPin");

        public Deliverer UsersCurrentDelivererDelivererIdPut(int? delivererId, Deliverer payload) => UsersCurrentDelivererDelivererIdPutWithHttpInfo(delivererId, payload).Data;
        public ApiResponse<Deliverer> UsersCurrentDelivererDelivererIdPutWithHttpInfo(int? delivererId, Deliverer payload) => Sync(UsersCurrentDelivererDelivererIdPutAsyncWithHttpInfo(delivererId, payload));
        public Task<Deliverer> UsersCurrentDelivererDelivererIdPutAsync(int? delivererId, Deliverer payload) => Data(UsersCurrentDelivererDelivererIdPutAsyncWithHttpInfo(delivererId, payload));
        /// <summary>
        /// The id selects the resource in the path while payload supplies the new content as the
        /// JSON body.
        /// </summary>
        public Task<ApiResponse<Deliverer>> UsersCurrentDelivererDelivererIdPutAsyncWithHttpInfo(int? delivererId, Deliverer payload) =>
            CallAsync<Deliverer>(nameof(UsersCurrentDelivererDelivererIdPut), Method.PUT, "/postbox/users/current/deliverer/" + delivererId, payload);

        public List<Deliverer> UsersCurrentDelivererGet() => UsersCurrentDelivererGetWithHttpInfo().Data;
        public ApiResponse<List<Deliverer>> UsersCurrentDelivererGetWithHttpInfo() => Sync(UsersCurrentDelivererGetAsyncWithHttpInfo());
        public Task<List<Deliverer>> UsersCurrentDelivererGetAsync() => Data(UsersCurrentDelivererGetAsyncWithHttpInfo());
        public Task<ApiResponse<List<Deliverer>>> UsersCurrentDelivererGetAsyncWithHttpInfo() =>
            CallAsync<List<Deliverer>>(nameof(UsersCurrentDelivererGet), Method.GET, "/postbox/users/current/deliverer");

        public Deliverer UsersCurrentDelivererPost(AddDelivererRequest request) => UsersCurrentDelivererPostWithHttpInfo(request).Data;
        public ApiResponse<Deliverer> UsersCurrentDelivererPostWithHttpInfo(AddDelivererRequest request) => Sync(UsersCurrentDelivererPostAsyncWithHttpInfo(request));
        public Task<Deliverer> UsersCurrentDelivererPostAsync(AddDelivererRequest request) => Data(UsersCurrentDelivererPostAsyncWithHttpInfo(request));
        public Task<ApiResponse<Deliverer>> UsersCurrentDelivererPostAsyncWithHttpInfo(AddDelivererRequest request) =>
            CallAsync<Deliverer>(nameof(UsersCurrentDelivererPost), Method.POST, "/postbox/users/current/deliverer", request);

        public List<Shipment> UsersCurrentShipmentGet() => UsersCurrentShipmentGetWithHttpInfo().Data;
        public ApiResponse<List<Shipment>> UsersCurrentShipmentGetWithHttpInfo() => Sync(UsersCurrentShipmentGetAsyncWithHttpInfo());
        public Task<List<Shipment>> UsersCurrentShipmentGetAsync() => Data(UsersCurrentShipmentGetAsyncWithHttpInfo());
        public Task<ApiResponse<List<Shipment>>> UsersCurrentShipmentGetAsyncWithHttpInfo() =>
            CallAsync<List<Shipment>>(nameof(UsersCurrentShipmentGet), Method.GET, "/postbox/users/current/shipment");

        /// <summary>
        /// Only task forms exist for this operation; error messages name it by the Async method
        /// name given to CallAsync.
        /// </summary>
        public Task<Shipment> UsersCurrentShipmentTestPostAsync(TestDeliverShipmentRequest request) =>
            Data(UsersCurrentShipmentTestPostAsyncWithHttpInfo(request));
        public Task<ApiResponse<Shipment>> UsersCurrentShipmentTestPostAsyncWithHttpInfo(TestDeliverShipmentRequest request) =>
            CallAsync<Shipment>(nameof(UsersCurrentShipmentTestPostAsync), Method.POST, "/postbox/users/current/shipmentTest", request);

        public Task<Shipment> UsersCurrentShipmentTestPutShipmentIdRemovedAsync(int? shipmentId) =>
            Data(UsersCurrentShipmentTestPutShipmentIdRemovedAsyncWithHttpInfo(shipmentId));
        /// <summary>
        /// A PUT with no body, whose path embeds the id between the two segments, for example
        /// ".../shipmentTest/7/removed" for shipmentId 7.
        /// </summary>
        public Task<ApiResponse<Shipment>> UsersCurrentShipmentTestPutShipmentIdRemovedAsyncWithHttpInfo(int? shipmentId) =>
            CallAsync<Shipment>(nameof(UsersCurrentShipmentTestPutShipmentIdRemovedAsync), Method.PUT, "/postbox/users/current/shipmentTest/" + shipmentId + "/removed");

        /// <summary>
        /// This one returns the full ApiResponse rather than unwrapping it, and its path uses the
        /// /iot prefix.
        /// </summary>
        public Task<ApiResponse<IotResponse>> IotCompartmentsGetAsync() =>
            CallAsync<IotResponse>(nameof(IotCompartmentsGetAsync), Method.GET, "/iot/compartments");

        /// <summary>
        /// Gets a file by its absolute URL (host and port of the gateway), with the configured
        /// credentials and timeout.
        /// </summary>
        public Task<Stream> GetDataFromPathGetAsync(string path) =>
            Data(CallAsync<Stream>(nameof(GetDataFromPathGetAsync), Method.GET, path));

        /// <summary>
        /// GetResult rethrows the task's own exception, such as an ApiException, rather than an
        /// AggregateException. CallAsync and Data resume with ConfigureAwait(false), so their
        /// continuations do not need the caller's synchronization context while it is blocked here.
        /// </summary>
        private static T Sync<T>(Task<T> task) => task.GetAwaiter().GetResult();

        /// <summary>
        /// Awaiting the call first lets any exception from CallAsync propagate unchanged; only a
        /// successful answer reaches .Data.
        /// </summary>
        private static async Task<T> Data<T>(Task<ApiResponse<T>> call) => (await call.ConfigureAwait(false)).Data;

        /// <summary>
        /// Builds the request (query parameters that have a value, a JSON body), runs it, lets the
        /// ExceptionFactory judge the answer and parses the body into T (a Stream gets the raw bytes).
        /// </summary>
        private async Task<ApiResponse<T>> CallAsync<T>(string methodName, Method method, string path, object body = null,
            params (string Name, object Value)[] query)
        {
            // The path is resolved against the RestClient's BaseUrl, which comes from
            // Configuration.BasePath.
            var request = new RestRequest(path, method);
            // Default headers are copied into every request at call time, so edits to
            // DefaultHeader apply to the next call.
            foreach (var header in Configuration.DefaultHeader)
                request.AddHeader(header.Key, header.Value);
            // A null nullable value boxes to null, so a skipped optional argument such as page
            // disappears here. The others are formatted with the invariant culture so that numbers
            // do not pick up local separators.
            foreach (var (name, value) in query.Where(q => q.Value != null))
                request.AddQueryParameter(name, Convert.ToString(value, CultureInfo.InvariantCulture));
            // Newtonsoft honours the DataContract/DataMember attributes on the models, so new
            // CallLogDeleteRequest(5) serializes as {"id":5}. Members marked EmitDefaultValue =
            // false are left out when null. RestSharp uses the parameter name "application/json"
            // as the body's content type.
            if (body != null)
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);

            // RestSharp reports HTTP errors and transport failures through the response (status
            // code, error message) instead of throwing, which is why the answer is judged by the
            // factory next.
            var response = await Configuration.ApiClient.RestClient.ExecuteAsync(request).ConfigureAwait(false);

            // The factory receives the operation name and the raw answer and returns an exception
            // or null. With the default factory, a 404 on IpclientCameraGet becomes
            // ApiException(404, "Error calling IpclientCameraGet: " + body), and a failed
            // connection arrives with status 0.
            var exception = ExceptionFactory?.Invoke(methodName, response);
            if (exception != null)
                throw exception;

            // Headers are grouped by exact name and the last value wins, so if two Set-Cookie
            // headers arrive, only the second appears in the dictionary.
            var headers = response.Headers.GroupBy(h => h.Name).ToDictionary(h => h.Key, h => h.Last().Value?.ToString());
            // The requested type decides how the body is read. Stream wraps the raw bytes, using
            // an empty array when there are none. Object ignores the body and yields null. Any
            // other type is parsed from the text content as JSON.
            object data = typeof(T) == typeof(Stream) ? new MemoryStream(response.RawBytes ?? new byte[0])
                : typeof(T) == typeof(Object) ? null
                : JsonConvert.DeserializeObject<T>(response.Content);
            // The boxed data is cast back to T, which holds for all three branches, including null
            // for Object, and the status enum is reduced to its numeric HTTP code.
            return new ApiResponse<T>((int) response.StatusCode, headers, (T) data);
        }
    }
}
