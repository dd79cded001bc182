/*
 * Reads and adds protection rules through one injected database context.
 */
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Protection;
using Microsoft.EntityFrameworkCore;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Repositories
{
    public class ProtectionRulesRepository
    {
        private readonly AgentDbContext _dbContext;

        public ProtectionRulesRepository(AgentDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<List<ProtectionRule>> GetAll()
        {
            // Loads the whole table into memory; with no rules it returns an empty list.
            return await _dbContext.ProtectionRules.ToListAsync();
        }

        public async Task Add(ProtectionRule rule)
        {
            await _dbContext.ProtectionRules.AddAsync(rule);
            // Saves at once, which also commits any other pending changes tracked by the same
            // context.
            await _dbContext.SaveChangesAsync();
        }
    }
}
