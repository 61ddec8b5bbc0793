/*
 * Keeps every server endpoint the client calls as a public static string, so request classes pick
 * an address by name, for example CategoryList reading ApiCategoryForm before it sends its
 * request.
 */
namespace DorviDor.Http
{
    public class UriString
    {
        /// <summary>
        /// The constructor sets nothing: every member is static and is read through the class name,
        /// so no instance is needed.
        /// </summary>
        public UriString()
        {
        }

        /// <summary>
        /// These fields are not readonly, so an assignment anywhere changes the address for every
        /// later request that reads it.
        /// </summary>
        public static string SsoLogin = "https://auth.medref.example/api/login";

        public static string SsoLogout = "https://auth.medref.example/api/login/logout";

        public static string SsoRegister = "https://auth.medref.example/account/register.do";

        public static string ApiInit = "http://drugs.medref.example/api/init";

        public static string ApiCheckVersion = "http://drugs.medref.example/api/check-version";

        public static string ApiSearchDrugs = "http://drugs.medref.example/api/search-drugs";

        public static string ApiCategoryForm = "http://drugs.medref.example/api/get-category";

        public static string ApiDrugBrief = "http://drugs.medref.example/api/get-drug-info";

        public static string ApiDrugDetail = "http://drugs.medref.example/api/get-drug-detail";

        public static string ApiDrugCollection = "http://drugs.medref.example/api/collect-drug";

        public static string ApiBatchGetDrugs = "http://drugs.medref.example/api/batch-get-drugs";

        public static string ApiGetDrugRate = "http://drugs.medref.example/api/get-rate";

        public static string ApiSetDrugRate = "http://drugs.medref.example/api/set-rate";
    }
}
