/*
 * Accepts an anonymous request only when its secure hash matches one the server computes and has
 * not been seen before for the same merchant and terminal. ExecuteInternal requires the hash and
 * transaction date and recomputes the hash with GenerateRequestSecureHashAnonymous, using the
 * merchant's decrypted secure key. It compares the two hashes ignoring case, then checks and
 * records the hash through AnonymousSecureHashDBHelper.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Concrete service that fixes AnonymousSecureHashOperations to the LB anonymous message types.
    /// </summary>
    public class LBAnonymousSecureHashService : AnonymousSecureHashOperations<LBAnonymousSecureHashReq, LBAnonymousSecureHashRes>
    {

    }
    public class AnonymousSecureHashOperations<T, R> : PayLinkOperationBase<T, R>
        where T : LBAnonymousSecureHashReq, new() where R : LBAnonymousSecureHashRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // Both the client hash and its date are required; if either is null or empty, the
            // method throws before any hashing.
            if (string.IsNullOrEmpty(requestParameter.SecureHashAnonymous) || string.IsNullOrEmpty(requestParameter.TransactionDateAnonymous))
                throw new SOLRANEXBusinessException(MwServerConstants.LBAnonymousData);


            // The merchant's stored secure key is decrypted with RC4DataEncryption before it is
            // used as the hashing key.
            string serverGeneratedSecureHashAnonymous = GenerateRequestSecureHashAnonymous(
               requestParameter.TerminalId,
               requestParameter.MerchantId,
               requestParameter.Amount,
               requestParameter.TransactionDateAnonymous,
               RC4DataEncryption.DecryptData(requestMerchant.MerchantSecureKey),
               requestParameter.MerchantReference
           );

            // The comparison ignores letter case, so a hash that differs only in case still
            // matches.
            if (requestParameter.SecureHashAnonymous.ToUpper() != serverGeneratedSecureHashAnonymous.ToUpper())
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidAnonymousReq);

            // The hash is stored before the request is accepted; of two identical requests only the
            // one that stores it passes.
            if (AnonymousSecureHashDBHelper.AnonymousSecureHashSelect(requestParameter.SecureHashAnonymous, requestMerchant.MerchantRefId, requestTerminal.NodeId))
                throw new SOLRANEXBusinessException(MwServerConstants.RequestAlreadyExecuted);

            // A false insert result is also reported as already executed, so the request passes
            // only when its hash is actually stored.
            if (!AnonymousSecureHashDBHelper.AnonymousSecureHashInsert(requestParameter.SecureHashAnonymous, requestMerchant.MerchantRefId, requestTerminal.NodeId))
                throw new SOLRANEXBusinessException(MwServerConstants.RequestAlreadyExecuted);
            responseParameter.Success = true;
        }

        /// <summary>
        /// Builds the hash from terminal ID, merchant ID, local date-time and amount, plus the
        /// merchant reference for merchants flagged for version two. ComposeData turns the pairs
        /// into one string and GenerateSecureHash signs it with the given key.
        /// </summary>
        public static string GenerateRequestSecureHashAnonymous(string TerminalId, string MerchantId, decimal? amount, string dateTimeLocalTrxn, string merchantSecureKey, string merchantReference)
        {

            var paramsForHashing = new Dictionary<string, string>();
            paramsForHashing.Add(
                MwServerConstants.TerminalId,
                TerminalId
                );
            paramsForHashing.Add(
                MwServerConstants.MerchantId,
                MerchantId
                );
            paramsForHashing.Add(
                MwServerConstants.DateTimeLocalTrxn,
                dateTimeLocalTrxn
                );
            // The amount uses default ToString formatting, so the client's hash matches only if
            // the client formats the amount the same way.
            paramsForHashing.Add(
                MwServerConstants.Amount,
                amount.ToString()
                );

            // The version check looks up the merchant by the MerchantId argument. If that ID does
            // not parse as a number, or no merchant is found, the reference is left out and the
            // version-one hash is produced.
            if (decimal.TryParse(MerchantId, out decimal merchantIdValue))
            {
                Merchant merchant = MerchantDBHelper.GetMerchantByMerchantId(merchantIdValue, false);
                if (merchant != null)
                {
                    if (merchant.IsLBAnonymousSecureHashVersionTwo)
                    {
                        paramsForHashing.Add(
                    MwServerConstants.MerchantReference,
                    merchantReference
                    );
                    }
                }
            }
            var dataToBeHashed = SecureHash.ComposeData(paramsForHashing);
            return SecureHash.GenerateSecureHash(dataToBeHashed, merchantSecureKey);
        }
    }
}
