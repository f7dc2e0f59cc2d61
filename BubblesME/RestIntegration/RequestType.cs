namespace RestIntegration
{
    /// <summary>
    /// The kind of a server request, which decides how its result is processed.
    /// </summary>
    public enum RequestType
    {
        GetEntity,
        CreateEntity,
        PatchEntity,
        UploadEntityImage,
        UploadOtherImages,
        FloorPlanExtrusion,
        DeleteEntity,
        GetExportDesignBoard,
        SignUp,
        LogIn,
        VerifyUser,
        ResetEmail,
        ChangePassword,
        ForgotPassword,
        ResendConfirmationCode,
        GetHandoverToken,
        LogOut,
        GetUrlImage,
        GetAblyToken,
        GetProjectChatHistory,
        GetUserImage,
        GetCoOpProject,
        GetCoOpFloor,
        GetUser,
        PatchUser,
        ReportLogs
    }
}
