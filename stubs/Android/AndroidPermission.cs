// Stand-in for AndroidPermission (UniAndroidPermission plugin): the permissions the app asks for.
public enum AndroidPermission
{
    CAMERA,
    READ_EXTERNAL_STORAGE
}
