/// <summary>
/// The kind of failure sent as the body of E_ErrorPopUp; ErrorPopupCommand picks the message.
/// </summary>
public enum ErrorType
{
    no_network_error,
    network_requries,
    null_error,
    normal_error,
    unknown_error,
    app_error,
    function_disabled,
    member_not_found,
    member_not_found_or_wrong_password,
    otmember_not_found,
    facebook_account_error
}
