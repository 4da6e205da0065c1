/*
 * Stand-in for approxy_feilu.dll, the vendor's native Windows FeiLu telephony library, which can't be had here.
 * There is no telephony server: both calls return 0.
 */
typedef int (*FeiLuSuccess)(const char *sid, int errorCode, const char *errorMsg, int errorMsgLen);

int fn_FeiLu_SendMessage_TelAgent(const char *host, int port, const char *sid, int telMontion, int inlineNumber,
    const char *oulineNumber, FeiLuSuccess callbackPointer)
{
    return 0;
}

int fn_FeiLu_SendMessage_TelAgent_PickUp(const char *host, int port, const char *oulineNumber)
{
    return 0;
}
