/*
 * String codes for the auth type and auth action; AuthenticationManager sends the same "e", "p",
 * "signUp" and "signIn" values as inline literals.
 */
using Newtonsoft.Json;

namespace DorreRel {
    public class Constants
    {
        public const string AUTHTYPE_EMAIL = "e";
        public const string AUTHTYPE_FACEBOOK = "f";
        public const string AUTHTYPE_PHONE = "p";

        public const string AUTHACTION_SIGN_UP = "signUp";
        public const string AUTHACTION_SIGN_IN = "signIn";
    }
}
