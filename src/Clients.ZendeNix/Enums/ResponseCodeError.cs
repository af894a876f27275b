namespace Clients.ZendeNix.Enums
{
    /// <summary>
    /// Value of the "CodeError" field, and None when it is missing. Members are grouped by kind,
    /// not declared in numeric order.
    /// </summary>
    public enum ResponseCodeError
    {
        //Ошибки бизнес-процесса:
        None = 0,
        OperationNotFound = 101,
        OperationDeprecated = 102,

        //Ошибки получения информации:
        InvalidKey = 401,
        BranchNotFound = 402,
        InvalidRequestParameters = 403,

        OperationInReturnStatus = 103,

        //Ошибка анулированя + создания pos-ов
        NotFoundPos = 411,
        PosCreationLimitExceeded = 412
    }
}
