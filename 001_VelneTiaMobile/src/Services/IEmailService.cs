/*
 * Declares local add, delete and listing of email addresses, and a Sync member with no arguments
 * or result.
 */
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IEmailService
    {
        Task Add(EmailAddress emailAddress);
        Task Delete(EmailAddress emailAddress);
        Task<List<EmailAddress>> GetAll();
        Task Sync();
    }
}
