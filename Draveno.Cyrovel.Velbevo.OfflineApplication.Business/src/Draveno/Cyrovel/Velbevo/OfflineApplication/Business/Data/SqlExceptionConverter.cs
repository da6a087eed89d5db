/*
 * Turns NHibernate database errors into exceptions: a Firebird key-constraint violation becomes a
 * DatabaseDataException, anything else goes to NHibernate's generic handling.
 */
using System;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using NHibernate.Exceptions;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{

    public class SqlExceptionConverter : ISQLExceptionConverter
    {
        const string KEY_VIOLATION_EXCEPTION_PATTERN = "^violation of .* constraint \"(?<key>[a-zA-Z\\\\_]*)\" .*";

        #region ISQLExceptionConverter Members
        public Exception Convert(AdoExceptionContextInfo exInfo)
        {
            FbException fbException = ADOExceptionHelper.ExtractDbException(exInfo.SqlException) as FbException;
            // The pattern is case-sensitive and anchored at the start, so only messages beginning
            // with lowercase "violation of" and naming a quoted constraint match; that case is
            // thrown, not returned.
            if (fbException != null && Regex.Match(fbException.Message, KEY_VIOLATION_EXCEPTION_PATTERN).Success)
            {
                throw new DatabaseDataException("Объект изменен или удален другим пользователем.", fbException);
            }
            return SQLStateConverter.HandledNonSpecificException(exInfo.SqlException, exInfo.Message, exInfo.Sql);
        }
        #endregion
    }
}
