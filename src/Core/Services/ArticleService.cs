/*
 * Looks up articles in the JSON data file. Each query reads and parses the whole file under
 * DataFileService's lock and hands back a task that is already complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Zalrotor.Core.Entities;

namespace Zalrotor.Core.Services
{
    public class ArticleService : DataFileService
    {
        public ArticleService(IPrincipal principal)
        {
        }

        public Task<IEnumerable<Article>> GetAll(Func<Article, bool> predicate)
        {
            return Task.FromResult(Read(x => x.Articles.Where(predicate).ToList().AsEnumerable()));
        }

        public Task<Article> GetByArticleNumber(string articleNumber)
        {
            // Null when no article carries that number; the match is exact and case-sensitive.
            return Task.FromResult(Read(x => x.Articles.FirstOrDefault(a => a.ArticleNumber == articleNumber)));
        }
    }
}
