using System;
using System.Collections.Generic;
using RestSharp;
using IPClient.Client;
using IPClient.Model;

namespace IPClient.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDefaultApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// sends a link to lets the client reset the password
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eMail"></param>
        /// <returns>SuccessResponse</returns>
        SuccessResponse IpclientAccountResetPasswordPost(string eMail);

        /// <summary>
        /// sends a link to lets the client reset the password
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eMail"></param>
        /// <returns>ApiResponse of SuccessResponse</returns>
        ApiResponse<SuccessResponse> IpclientAccountResetPasswordPostWithHttpInfo(string eMail);
        /// <summary>
        /// updates the password of the user associated with the given username and token
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userName"></param>
        /// <param name="token"></param>
        /// <param name="password"></param>
        /// <returns>SuccessResponse</returns>
        SuccessResponse IpclientAccountUpdatePasswordPost(string userName, string token, string password);

        /// <summary>
        /// updates the password of the user associated with the given username and token
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userName"></param>
        /// <param name="token"></param>
        /// <param name="password"></param>
        /// <returns>ApiResponse of SuccessResponse</returns>
        ApiResponse<SuccessResponse> IpclientAccountUpdatePasswordPostWithHttpInfo(string userName, string token, string password);
        /// <summary>
        /// Deletes a call from the call log
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns></returns>
        void IpclientCallLogDelete(CallLogDeleteRequest id);

        /// <summary>
        /// Deletes a call from the call log
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> IpclientCallLogDeleteWithHttpInfo(CallLogDeleteRequest id);
        /// <summary>
        /// Gets the call log
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="pageSize">Element per page (optional)</param>
        /// <param name="page">The current page number (optional)</param>
        /// <returns>CallLogResponse</returns>
        CallLogResponse IpclientCallLogGet(int? pageSize = null, int? page = null);

        /// <summary>
        /// Gets the call log
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="pageSize">Element per page (optional)</param>
        /// <param name="page">The current page number (optional)</param>
        /// <returns>ApiResponse of CallLogResponse</returns>
        ApiResponse<CallLogResponse> IpclientCallLogGetWithHttpInfo(int? pageSize = null, int? page = null);
        /// <summary>
        /// Updates a call in the calllog
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns></returns>
        void IpclientCallLogPost(CallLogUpdateRequest id);

        /// <summary>
        /// Updates a call in the calllog
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> IpclientCallLogPostWithHttpInfo(CallLogUpdateRequest id);
        /// <summary>
        /// Activates the selected camera
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trigger"></param>
        /// <returns></returns>
        void IpclientCameraActivatePost(ActivateCameraRequest trigger);

        /// <summary>
        /// Activates the selected camera
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trigger"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> IpclientCameraActivatePostWithHttpInfo(ActivateCameraRequest trigger);
        /// <summary>
        /// Gets the available cameras
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>CameraResponse</returns>
        CameraResponse IpclientCameraGet();

        /// <summary>
        /// Gets the available cameras
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of CameraResponse</returns>
        ApiResponse<CameraResponse> IpclientCameraGetWithHttpInfo();
        /// <summary>
        /// Permits accessing the system after clicking on a lead
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>CreateAccountResponse</returns>
        CreateAccountResponse IpclientDemoCreateAccountPost(CreateAccountRequest guid);

        /// <summary>
        /// Permits accessing the system after clicking on a lead
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>ApiResponse of CreateAccountResponse</returns>
        ApiResponse<CreateAccountResponse> IpclientDemoCreateAccountPostWithHttpInfo(CreateAccountRequest guid);
        /// <summary>
        /// Requests a callback from the license owner
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delay"></param>
        /// <returns>SuccessResponse</returns>
        SuccessResponse IpclientDemoRequestCallPost(RequestCallRequest delay);

        /// <summary>
        /// Requests a callback from the license owner
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delay"></param>
        /// <returns>ApiResponse of SuccessResponse</returns>
        ApiResponse<SuccessResponse> IpclientDemoRequestCallPostWithHttpInfo(RequestCallRequest delay);
        /// <summary>
        /// Gets the addresses of the available doorstations
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>DoorstationResponse</returns>
        DoorstationResponse IpclientDoorstationGet();

        /// <summary>
        /// Gets the addresses of the available doorstations
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of DoorstationResponse</returns>
        ApiResponse<DoorstationResponse> IpclientDoorstationGetWithHttpInfo();
        /// <summary>
        /// Gets the early media pcm of the selected device
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="earlyMedia"></param>
        /// <returns>System.IO.Stream</returns>
        System.IO.Stream IpclientEarlyMediaPost(EarlyMediaRequest earlyMedia);

        /// <summary>
        /// Gets the early media pcm of the selected device
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="earlyMedia"></param>
        /// <returns>ApiResponse of System.IO.Stream</returns>
        ApiResponse<System.IO.Stream> IpclientEarlyMediaPostWithHttpInfo(EarlyMediaRequest earlyMedia);
        /// <summary>
        /// Gets the features available on this device.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>FeatureResponse</returns>
        FeatureResponse IpclientFeatureGet();

        /// <summary>
        /// Gets the features available on this device.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of FeatureResponse</returns>
        ApiResponse<FeatureResponse> IpclientFeatureGetWithHttpInfo();
        /// <summary>
        /// Gets the device logs
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>System.IO.Stream</returns>
        System.IO.Stream IpclientLogGet();

        /// <summary>
        /// Gets the device logs
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of System.IO.Stream</returns>
        ApiResponse<System.IO.Stream> IpclientLogGetWithHttpInfo();
        /// <summary>
        /// Gets the last message of the day
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>IpClientMessageResponse</returns>
        IpClientMessageResponse IpclientMessageGet();

        /// <summary>
        /// Gets the last message of the day
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of IpClientMessageResponse</returns>
        ApiResponse<IpClientMessageResponse> IpclientMessageGetWithHttpInfo();
        /// <summary>
        /// Updates the token used for push notifications. If this is called with a null body, the push
        /// notification service is disabled without updating the token.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="info"> (optional)</param>
        /// <returns></returns>
        void IpclientNotificationInfoPost(NotificationInfoRequest info = null);

        /// <summary>
        /// Updates the token used for push notifications. If this is called with a null body, the push
        /// notification service is disabled without updating the token.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="info"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> IpclientNotificationInfoPostWithHttpInfo(NotificationInfoRequest info = null);
        /// <summary>
        /// Marks the push notification as handled. If this is called with a null body, the push
        /// notification service for the receiving device is disabled.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="info"> (optional)</param>
        /// <returns></returns>
        void IpclientNotificationReceivedPost(NotificationReceivedRequest info = null);

        /// <summary>
        /// Marks the push notification as handled. If this is called with a null body, the push
        /// notification service for the receiving device is disabled.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="info"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> IpclientNotificationReceivedPostWithHttpInfo(NotificationReceivedRequest info = null);
        /// <summary>
        /// Indicates whether or not the license is allowed to receive push notifications.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>NotificationStatusReponse</returns>
        NotificationStatusReponse IpclientNotificationStatusGet();

        /// <summary>
        /// Indicates whether or not the license is allowed to receive push notifications.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of NotificationStatusReponse</returns>
        ApiResponse<NotificationStatusReponse> IpclientNotificationStatusGetWithHttpInfo();
        /// <summary>
        /// Gets an image that relates to a specific camera
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">The logical name of the requested image (optional)</param>
        /// <returns>System.IO.Stream</returns>
        System.IO.Stream IpclientPictureGet(string name = null);

        /// <summary>
        /// Gets an image that relates to a specific camera
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">The logical name of the requested image (optional)</param>
        /// <returns>ApiResponse of System.IO.Stream</returns>
        ApiResponse<System.IO.Stream> IpclientPictureGetWithHttpInfo(string name = null);
        /// <summary>
        /// Gets the device status
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>IpClientStatusResponse</returns>
        IpClientStatusResponse IpclientStatusGet();

        /// <summary>
        /// Gets the device status
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of IpClientStatusResponse</returns>
        ApiResponse<IpClientStatusResponse> IpclientStatusGetWithHttpInfo();
        /// <summary>
        /// Gets the control elements on the home screen of the app
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>IpClientTriggerResponse</returns>
        IpClientTriggerResponse IpclientTriggerGet();

        /// <summary>
        /// Gets the control elements on the home screen of the app
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of IpClientTriggerResponse</returns>
        ApiResponse<IpClientTriggerResponse> IpclientTriggerGetWithHttpInfo();
        /// <summary>
        /// Activates the selected control element
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trigger"></param>
        /// <returns></returns>
        void IpclientTriggerPost(TriggerRequest trigger);

        /// <summary>
        /// Activates the selected control element
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trigger"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> IpclientTriggerPostWithHttpInfo(TriggerRequest trigger);
        /// <summary>
        /// Gets the status of the gateway add-on
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>StatusResponse</returns>
        StatusResponse StatusGet();

        /// <summary>
        /// Gets the status of the gateway add-on
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of StatusResponse</returns>
        ApiResponse<StatusResponse> StatusGetWithHttpInfo();

        /// <summary>
        /// Get a list of allowed/possibly returned shipping providers
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;ShippingProvider&gt;</returns>
        List<ShippingProvider> ShippingProvidersGet();

        /// <summary>
        /// Get a list of allowed/possibly returned shipping providers
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;ShippingProvider&gt;</returns>
        ApiResponse<List<ShippingProvider>> ShippingProvidersGetWithHttpInfo();
        /// <summary>
        /// deletes a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <returns></returns>
        void UsersCurrentDelivererDelivererIdDelete(int? delivererId);

        /// <summary>
        /// deletes a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UsersCurrentDelivererDelivererIdDeleteWithHttpInfo(int? delivererId);
        /// <summary>
        /// regenerates the deliverer&#x27;s delivery pin
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <returns>Deliverer</returns>
        Deliverer UsersCurrentDelivererDelivererIdDeliveryPinPost(int? delivererId);

        /// <summary>
        /// regenerates the deliverer&#x27;s delivery pin
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <returns>ApiResponse of Deliverer</returns>
        ApiResponse<Deliverer> UsersCurrentDelivererDelivererIdDeliveryPinPostWithHttpInfo(int? delivererId);
        /// <summary>
        /// edits a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <param name="payload">the new deliverer</param>
        /// <returns>Deliverer</returns>
        Deliverer UsersCurrentDelivererDelivererIdPut(int? delivererId, Deliverer payload);

        /// <summary>
        /// edits a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <param name="payload">the new deliverer</param>
        /// <returns>ApiResponse of Deliverer</returns>
        ApiResponse<Deliverer> UsersCurrentDelivererDelivererIdPutWithHttpInfo(int? delivererId, Deliverer payload);
        /// <summary>
        /// all the deliverers
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;Deliverer&gt;</returns>
        List<Deliverer> UsersCurrentDelivererGet();

        /// <summary>
        /// all the deliverers
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;Deliverer&gt;</returns>
        ApiResponse<List<Deliverer>> UsersCurrentDelivererGetWithHttpInfo();
        /// <summary>
        /// adds a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="request"></param>
        /// <returns>Deliverer</returns>
        Deliverer UsersCurrentDelivererPost(AddDelivererRequest request);

        /// <summary>
        /// adds a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="request"></param>
        /// <returns>ApiResponse of Deliverer</returns>
        ApiResponse<Deliverer> UsersCurrentDelivererPostWithHttpInfo(AddDelivererRequest request);
        /// <summary>
        /// all the shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;Shipment&gt;</returns>
        List<Shipment> UsersCurrentShipmentGet();

        /// <summary>
        /// all the shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;Shipment&gt;</returns>
        ApiResponse<List<Shipment>> UsersCurrentShipmentGetWithHttpInfo();
        #endregion Synchronous Operations
        #region Asynchronous Operations
        /// <summary>
        /// sends a link to lets the client reset the password
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eMail"></param>
        /// <returns>Task of SuccessResponse</returns>
        System.Threading.Tasks.Task<SuccessResponse> IpclientAccountResetPasswordPostAsync(string eMail);

        /// <summary>
        /// sends a link to lets the client reset the password
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eMail"></param>
        /// <returns>Task of ApiResponse (SuccessResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<SuccessResponse>> IpclientAccountResetPasswordPostAsyncWithHttpInfo(string eMail);
        /// <summary>
        /// updates the password of the user associated with the given username and token
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userName"></param>
        /// <param name="token"></param>
        /// <param name="password"></param>
        /// <returns>Task of SuccessResponse</returns>
        System.Threading.Tasks.Task<SuccessResponse> IpclientAccountUpdatePasswordPostAsync(string userName, string token, string password);

        /// <summary>
        /// updates the password of the user associated with the given username and token
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userName"></param>
        /// <param name="token"></param>
        /// <param name="password"></param>
        /// <returns>Task of ApiResponse (SuccessResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<SuccessResponse>> IpclientAccountUpdatePasswordPostAsyncWithHttpInfo(string userName, string token, string password);
        /// <summary>
        /// Deletes a call from the call log
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task IpclientCallLogDeleteAsync(CallLogDeleteRequest id);

        /// <summary>
        /// Deletes a call from the call log
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> IpclientCallLogDeleteAsyncWithHttpInfo(CallLogDeleteRequest id);
        /// <summary>
        /// Gets the call log
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="pageSize">Element per page (optional)</param>
        /// <param name="page">The current page number (optional)</param>
        /// <returns>Task of CallLogResponse</returns>
        System.Threading.Tasks.Task<CallLogResponse> IpclientCallLogGetAsync(int? pageSize = null, int? page = null);

        /// <summary>
        /// Gets the call log
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="pageSize">Element per page (optional)</param>
        /// <param name="page">The current page number (optional)</param>
        /// <returns>Task of ApiResponse (CallLogResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<CallLogResponse>> IpclientCallLogGetAsyncWithHttpInfo(int? pageSize = null, int? page = null);
        /// <summary>
        /// Updates a call in the calllog
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task IpclientCallLogPostAsync(CallLogUpdateRequest id);

        /// <summary>
        /// Updates a call in the calllog
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> IpclientCallLogPostAsyncWithHttpInfo(CallLogUpdateRequest id);
        /// <summary>
        /// Activates the selected camera
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trigger"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task IpclientCameraActivatePostAsync(ActivateCameraRequest trigger);

        /// <summary>
        /// Activates the selected camera
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trigger"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> IpclientCameraActivatePostAsyncWithHttpInfo(ActivateCameraRequest trigger);
        /// <summary>
        /// Gets the available cameras
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of CameraResponse</returns>
        System.Threading.Tasks.Task<CameraResponse> IpclientCameraGetAsync();

        /// <summary>
        /// Gets the available cameras
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (CameraResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<CameraResponse>> IpclientCameraGetAsyncWithHttpInfo();
        /// <summary>
        /// Permits accessing the system after clicking on a lead
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>Task of CreateAccountResponse</returns>
        System.Threading.Tasks.Task<CreateAccountResponse> IpclientDemoCreateAccountPostAsync(CreateAccountRequest guid);

        /// <summary>
        /// Permits accessing the system after clicking on a lead
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>Task of ApiResponse (CreateAccountResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<CreateAccountResponse>> IpclientDemoCreateAccountPostAsyncWithHttpInfo(CreateAccountRequest guid);
        /// <summary>
        /// Requests a callback from the license owner
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delay"></param>
        /// <returns>Task of SuccessResponse</returns>
        System.Threading.Tasks.Task<SuccessResponse> IpclientDemoRequestCallPostAsync(RequestCallRequest delay);

        /// <summary>
        /// Requests a callback from the license owner
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delay"></param>
        /// <returns>Task of ApiResponse (SuccessResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<SuccessResponse>> IpclientDemoRequestCallPostAsyncWithHttpInfo(RequestCallRequest delay);
        /// <summary>
        /// Gets the addresses of the available doorstations
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of DoorstationResponse</returns>
        System.Threading.Tasks.Task<DoorstationResponse> IpclientDoorstationGetAsync();

        /// <summary>
        /// Gets the addresses of the available doorstations
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (DoorstationResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<DoorstationResponse>> IpclientDoorstationGetAsyncWithHttpInfo();
        /// <summary>
        /// Gets the early media pcm of the selected device
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="earlyMedia"></param>
        /// <returns>Task of System.IO.Stream</returns>
        System.Threading.Tasks.Task<System.IO.Stream> IpclientEarlyMediaPostAsync(EarlyMediaRequest earlyMedia);

        /// <summary>
        /// Gets the early media pcm of the selected device
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="earlyMedia"></param>
        /// <returns>Task of ApiResponse (System.IO.Stream)</returns>
        System.Threading.Tasks.Task<ApiResponse<System.IO.Stream>> IpclientEarlyMediaPostAsyncWithHttpInfo(EarlyMediaRequest earlyMedia);
        /// <summary>
        /// Gets the features available on this device.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of FeatureResponse</returns>
        System.Threading.Tasks.Task<FeatureResponse> IpclientFeatureGetAsync();

        /// <summary>
        /// Gets the features available on this device.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (FeatureResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<FeatureResponse>> IpclientFeatureGetAsyncWithHttpInfo();
        /// <summary>
        /// Gets the device logs
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of System.IO.Stream</returns>
        System.Threading.Tasks.Task<System.IO.Stream> IpclientLogGetAsync();

        /// <summary>
        /// Gets the device logs
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (System.IO.Stream)</returns>
        System.Threading.Tasks.Task<ApiResponse<System.IO.Stream>> IpclientLogGetAsyncWithHttpInfo();
        /// <summary>
        /// Gets the last message of the day
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of IpClientMessageResponse</returns>
        System.Threading.Tasks.Task<IpClientMessageResponse> IpclientMessageGetAsync();

        /// <summary>
        /// Gets the last message of the day
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (IpClientMessageResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<IpClientMessageResponse>> IpclientMessageGetAsyncWithHttpInfo();
        /// <summary>
        /// Updates the token used for push notifications. If this is called with a null body, the push
        /// notification service is disabled without updating the token.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="info"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task IpclientNotificationInfoPostAsync(NotificationInfoRequest info = null);

        /// <summary>
        /// Updates the token used for push notifications. If this is called with a null body, the push
        /// notification service is disabled without updating the token.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="info"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> IpclientNotificationInfoPostAsyncWithHttpInfo(NotificationInfoRequest info = null);
        /// <summary>
        /// Marks the push notification as handled. If this is called with a null body, the push
        /// notification service for the receiving device is disabled.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="info"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task IpclientNotificationReceivedPostAsync(NotificationReceivedRequest info = null);

        /// <summary>
        /// Marks the push notification as handled. If this is called with a null body, the push
        /// notification service for the receiving device is disabled.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="info"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> IpclientNotificationReceivedPostAsyncWithHttpInfo(NotificationReceivedRequest info = null);
        /// <summary>
        /// Indicates whether or not the license is allowed to receive push notifications.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of NotificationStatusReponse</returns>
        System.Threading.Tasks.Task<NotificationStatusReponse> IpclientNotificationStatusGetAsync();

        /// <summary>
        /// Indicates whether or not the license is allowed to receive push notifications.
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (NotificationStatusReponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<NotificationStatusReponse>> IpclientNotificationStatusGetAsyncWithHttpInfo();
        /// <summary>
        /// Gets an image from a path
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="path">The path to the file, can start with intercom</param>
        /// <returns>Task of System.IO.Stream</returns>
        System.Threading.Tasks.Task<System.IO.Stream> GetDataFromPathGetAsync(String path);

        /// <summary>
        /// Gets an image that relates to a specific camera
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">The logical name of the requested image (optional)</param>
        /// <returns>Task of System.IO.Stream</returns>
        System.Threading.Tasks.Task<System.IO.Stream> IpclientPictureGetAsync(string name = null);

        /// <summary>
        /// Gets an image that relates to a specific camera
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">The logical name of the requested image (optional)</param>
        /// <returns>Task of ApiResponse (System.IO.Stream)</returns>
        System.Threading.Tasks.Task<ApiResponse<System.IO.Stream>> IpclientPictureGetAsyncWithHttpInfo(string name = null);
        /// <summary>
        /// Gets the device status
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of IpClientStatusResponse</returns>
        System.Threading.Tasks.Task<IpClientStatusResponse> IpclientStatusGetAsync();

        /// <summary>
        /// Gets the device status
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (IpClientStatusResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<IpClientStatusResponse>> IpclientStatusGetAsyncWithHttpInfo();
        /// <summary>
        /// Gets the control elements on the home screen of the app
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of IpClientTriggerResponse</returns>
        System.Threading.Tasks.Task<IpClientTriggerResponse> IpclientTriggerGetAsync();

        /// <summary>
        /// Gets the control elements on the home screen of the app
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (IpClientTriggerResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<IpClientTriggerResponse>> IpclientTriggerGetAsyncWithHttpInfo();
        /// <summary>
        /// Activates the selected control element
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trigger"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task IpclientTriggerPostAsync(TriggerRequest trigger);

        /// <summary>
        /// Activates the selected control element
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trigger"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> IpclientTriggerPostAsyncWithHttpInfo(TriggerRequest trigger);
        /// <summary>
        /// Gets the status of the gateway add-on
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of StatusResponse</returns>
        System.Threading.Tasks.Task<StatusResponse> StatusGetAsync();

        /// <summary>
        /// Gets the status of the gateway add-on
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (StatusResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<StatusResponse>> StatusGetAsyncWithHttpInfo();
        /// <summary>
        /// Get a list of allowed/possibly returned shipping providers
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;ShippingProvider&gt;</returns>
        System.Threading.Tasks.Task<List<ShippingProvider>> ShippingProvidersGetAsync();

        /// <summary>
        /// Get a list of allowed/possibly returned shipping providers
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;ShippingProvider&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<ShippingProvider>>> ShippingProvidersGetAsyncWithHttpInfo();
        /// <summary>
        /// deletes a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UsersCurrentDelivererDelivererIdDeleteAsync(int? delivererId);

        /// <summary>
        /// deletes a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UsersCurrentDelivererDelivererIdDeleteAsyncWithHttpInfo(int? delivererId);
        /// <summary>
        /// regenerates the deliverer&#x27;s delivery pin
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <returns>Task of Deliverer</returns>
        System.Threading.Tasks.Task<Deliverer> UsersCurrentDelivererDelivererIdDeliveryPinPostAsync(int? delivererId);

        /// <summary>
        /// regenerates the deliverer&#x27;s delivery pin
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <returns>Task of ApiResponse (Deliverer)</returns>
        System.Threading.Tasks.Task<ApiResponse<Deliverer>> UsersCurrentDelivererDelivererIdDeliveryPinPostAsyncWithHttpInfo(int? delivererId);
        /// <summary>
        /// edits a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <param name="payload">the new deliverer</param>
        /// <returns>Task of Deliverer</returns>
        System.Threading.Tasks.Task<Deliverer> UsersCurrentDelivererDelivererIdPutAsync(int? delivererId, Deliverer payload);

        /// <summary>
        /// edits a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="delivererId">the deliverer identifier</param>
        /// <param name="payload">the new deliverer</param>
        /// <returns>Task of ApiResponse (Deliverer)</returns>
        System.Threading.Tasks.Task<ApiResponse<Deliverer>> UsersCurrentDelivererDelivererIdPutAsyncWithHttpInfo(int? delivererId, Deliverer payload);
        /// <summary>
        /// all the deliverers
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;Deliverer&gt;</returns>
        System.Threading.Tasks.Task<List<Deliverer>> UsersCurrentDelivererGetAsync();

        /// <summary>
        /// all the deliverers
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;Deliverer&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Deliverer>>> UsersCurrentDelivererGetAsyncWithHttpInfo();
        /// <summary>
        /// adds a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="request"></param>
        /// <returns>Task of Deliverer</returns>
        System.Threading.Tasks.Task<Deliverer> UsersCurrentDelivererPostAsync(AddDelivererRequest request);

        /// <summary>
        /// adds a deliverer, which allows him to take over shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="request"></param>
        /// <returns>Task of ApiResponse (Deliverer)</returns>
        System.Threading.Tasks.Task<ApiResponse<Deliverer>> UsersCurrentDelivererPostAsyncWithHttpInfo(AddDelivererRequest request);
        /// <summary>
        /// all the shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;Shipment&gt;</returns>
        System.Threading.Tasks.Task<List<Shipment>> UsersCurrentShipmentGetAsync();

        /// <summary>
        /// all the shipments
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;Shipment&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Shipment>>> UsersCurrentShipmentGetAsyncWithHttpInfo();
        /// <summary>
        /// Creates a test delivery for the shipment named in the request and returns the resulting
        /// shipment.
        /// </summary>
        System.Threading.Tasks.Task<Shipment> UsersCurrentShipmentTestPostAsync (IPClient.Model.TestDeliverShipmentRequest request);

        /// <summary>
        ///  creates a testdelivery for the given shipment Id
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="request"></param>
        /// <returns>Task of ApiResponse (Shipment)</returns>
        System.Threading.Tasks.Task<ApiResponse<Shipment>> UsersCurrentShipmentTestPostAsyncWithHttpInfo (IPClient.Model.TestDeliverShipmentRequest request);
        /// <summary>
        /// Marks the given test shipment as removed and returns the shipment as it stands
        /// afterwards.
        /// </summary>
        System.Threading.Tasks.Task<Shipment> UsersCurrentShipmentTestPutShipmentIdRemovedAsync (int? shipmentId);

        /// <summary>
        /// remove the given test shipment
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="shipmentId"></param>
        /// <returns>Task of ApiResponse (Shipment)</returns>
        System.Threading.Tasks.Task<ApiResponse<Shipment>> UsersCurrentShipmentTestPutShipmentIdRemovedAsyncWithHttpInfo (int? shipmentId);
        /// <summary>
        /// Get the state of the outputs
        /// </summary>
        /// <exception cref="IPClient.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (IotResponse)</returns>
        System.Threading.Tasks.Task<IPClient.Client.ApiResponse<IPClient.Model.IotResponse>> IotCompartmentsGetAsync ();
        #endregion Asynchronous Operations
    }
}
