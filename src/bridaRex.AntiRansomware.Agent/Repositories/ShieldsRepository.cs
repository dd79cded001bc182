/*
 * Reads and writes shield item records in the agent database through the AgentDbContext passed to
 * the constructor. Items are looked up by Cid, by full path, or by full path limited to
 * directories. Every write method saves straight away instead of leaving changes pending.
 * AddOrUpdateAsync and DeleteByPath match records by FullPath, while Delete matches by Cid.
 */
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace bridaRex.AntiRansomware.Agent.Repositories
{
    public class ShieldsRepository
    {
        private readonly AgentDbContext _dbContext;

        public ShieldsRepository(AgentDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<List<ShieldItemEntity>> GetAll(params ShieldedItemType[] types)
        {
            // A null or empty types array means no filter: GetAll() returns every shield, while
            // GetAll(ShieldedItemType.Directory) returns only directory items.
            if(types?.Any() ?? false)
                return await _dbContext.Shields.Where(x => types.Contains(x.ItemType)).ToListAsync();
            return await _dbContext.Shields.ToListAsync();
        }

        public async Task<ShieldItemEntity> GetByKey(string cid)
        {
            return await _dbContext.Shields.FirstOrDefaultAsync(x => x.Cid == cid);
        }

        public async Task<ShieldItemEntity?> GetByPath(string filePath)
        {
            return await _dbContext.Shields.FirstOrDefaultAsync(x => x.FullPath == filePath);
        }

        public async Task AddOrUpdateAsync(ShieldItemEntity item)
        {
            // FullPath, not Cid, decides whether this becomes an insert or an update, so two items
            // with the same path end up as one row.
            var entity = _dbContext.Shields.FirstOrDefault(x => x.FullPath == item.FullPath);
            if (entity == null)
            {
                await _dbContext.Shields.AddAsync(item);
            }
            else
            {
                // Copies the incoming values onto the already-tracked entity, keeping its key, so no
                // second instance with the same key gets attached.
                item.Id = entity.Id;
                _dbContext.Entry(entity).CurrentValues.SetValues(item);
            }

            // One save covers both branches, so an add or an update is written before the method
            // returns.
            await _dbContext.SaveChangesAsync();
        }

        public async Task<int> UpdateAsync(ShieldItemEntity item)
        {
            _dbContext.Shields.Update(item);
            return await _dbContext.SaveChangesAsync();
        }

        public async Task<bool> Delete(string cid)
        {
            // If no item has this Cid the method returns false without touching the database;
            // otherwise it returns true only when the save reports at least one changed row.
            var file = await GetByKey(cid);
            if (file != null)
            {
                _dbContext.Remove(file);
                var result = await _dbContext.SaveChangesAsync();
                return result > 0;
            }

            return false;
        }


        public async Task<bool> DeleteByPath(string path)
        {
            // ExecuteDeleteAsync runs the delete directly in the database without loading
            // entities; on success the change tracker of DbManager.Context is then cleared.
            var rowsAffected = await _dbContext.Shields.Where(c => c.FullPath == path).ExecuteDeleteAsync();
            var success = rowsAffected > 0;
            if (success)
                DbManager.Context.ChangeTracker.Clear();
            return success;
        }

        public async Task<ShieldItemEntity?> GetShieldItemByDirectoryPath(string directoryPath)
        {
            return await _dbContext.Shields.FirstOrDefaultAsync(x => x.FullPath == directoryPath && x.ItemType == ShieldedItemType.Directory);
        }
    }
}
