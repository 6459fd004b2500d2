/*
 * Holds the reference tables in memory for the life of the process. The first access to Instance
 * builds the single instance, whose constructor reads each table from the database. Later lookups
 * are served from these lists with no further reads. Lookups scan the lists linearly and, when
 * nothing matches, fall back to the raw code, an empty string or null. Merchants are the exception
 * and are read fresh on every access to MerchantList. Table changes made after first use are not
 * seen by this instance.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using SOLRANEX.DBHelper;
using System.Collections.Generic;
using System.Linq;

namespace Framework.Manager
{
    /// <summary>The reference tables, read once at start and kept in memory.</summary>
    public class CacheManager
    {
        private static CacheManager instance;
        private static readonly object syncRoot = new object();

        public static CacheManager Instance
        {
            get
            {
                // The lock makes concurrent first callers share one instance, so the tables are
                // loaded once. Every later call still takes the lock, but only returns the field.
                lock (syncRoot)
                {
                    return instance ?? (instance = new CacheManager());
                }
            }
        }

        private CacheManager()
        {
            CountryList = ReferenceDataDBHelper.GetAll<Country>("Country");
            StateList = ReferenceDataDBHelper.GetAll<State>("State");
            BankConfigurationList = ReferenceDataDBHelper.GetAll<BankConfiguration>("BankConfiguration");
            CurrencyList = ReferenceDataDBHelper.GetAll<Currency>("Currency");
            MerchantCategoryCodeList = ReferenceDataDBHelper.GetAll<MerchantCategoryCode>("MerchantCategoryCode");
            ErrorMessageList = ReferenceDataDBHelper.GetAll<ErrorMessage>("ErrorMessage");
            NotificationMessageList = ReferenceDataDBHelper.GetAll<NotificationMessage>("NotificationMessage");
            SysConfigurationList = ReferenceDataDBHelper.GetAll<SysConfiguration>("SysConfiguration");
            TransactionTypesList = ReferenceDataDBHelper.GetAll<TransactionTypes>("TransactionTypes");
            TransactionResponseList = ReferenceDataDBHelper.GetAll<TransactionResponse>("TransactionResponse");
            // ProductInfo keeps only the first row, or an empty object when the table has no rows,
            // so callers never receive null from it.
            ProductInfo = ReferenceDataDBHelper.GetAll<ProductInfo>("ProductInfo").FirstOrDefault() ?? new ProductInfo();
            TransactionTypesList = ReferenceDataDBHelper.GetAll<TransactionTypes>("TransactionTypes");
        }

        public List<Country> CountryList { get; private set; }
        public List<State> StateList { get; private set; }
        public List<BankConfiguration> BankConfigurationList { get; private set; }
        /// <summary>
        /// A second spelling that returns the same BankConfigurationList.
        /// </summary>
        public List<BankConfiguration> BankConfigurationlist
        {
            get { return BankConfigurationList; }
        }
        public List<Currency> CurrencyList { get; private set; }
        public List<MerchantCategoryCode> MerchantCategoryCodeList { get; private set; }
        public List<ErrorMessage> ErrorMessageList { get; private set; }
        public List<NotificationMessage> NotificationMessageList { get; private set; }
        public List<SysConfiguration> SysConfigurationList { get; private set; }
        public ProductInfo ProductInfo { get; private set; }
        public List<TransactionTypes> TransactionTypesList { get; private set; }
        public List<TransactionResponse> TransactionResponseList { get; private set; }

        /// <summary>The text of a transaction response code, in Arabic when asked; the code itself when it is unknown.</summary>
        public string GetTransactionResponse(string code, bool arabic)
        {
            var response = TransactionResponseList.FirstOrDefault(r => r.Code == code);
            // Example: for code "05" with both texts present and arabic true, DescriptionAr is
            // returned. If DescriptionAr is blank, Description is returned instead. An unknown
            // code returns "05" itself.
            return response == null ? code : arabic && !string.IsNullOrWhiteSpace(response.DescriptionAr) ? response.DescriptionAr : response.Description;
        }

        /// <summary>The merchants, read at each use: merchants are registered while the program runs.</summary>
        public List<CachedMerchant> MerchantList
        {
            get { return CachedMerchantDBHelper.GetAll(); }
        }

        public BankConfiguration GetBankConfiguration(long bankId)
        {
            // Returns null when the bank has no configuration row. Callers must check, as the
            // login flow does before throwing BankConfigurationMissing.
            return BankConfigurationList.FirstOrDefault(b => b.BankId == bankId);
        }

        /// <summary>The text of a transaction response (action) code; the code itself when it is unknown.</summary>
        public string GetTransactionResponseDescription(int code)
        {
            // The int is matched as its plain decimal string, so 5 matches code "5" but not "05".
            return GetTransactionResponse(code.ToString(), false);
        }

        /// <summary>The name of a transaction type in the language asked for; empty for an unknown type.</summary>
        public string WrapTransactionTypeName(int transactionTypeId, CUBELang language)
        {
            var type = TransactionTypesList.FirstOrDefault(t => t.TransactionTypeId == transactionTypeId);
            // When Arabic is asked for but NameAr is blank, Name is returned, the same fallback
            // GetTransactionResponse uses.
            return type == null ? string.Empty : language == CUBELang.ar && !string.IsNullOrWhiteSpace(type.NameAr) ? type.NameAr : type.Name;
        }
    }
}
