/*
 * Image service contract. The older upload, info, list and delete calls key images by a session id
 * string and an image id. The managed-image calls key them by an owner id and an image id. Owner
 * ids can begin with one of the two prefixes declared here, and the owner checks,
 * CreateProfileOwnerId and the access-state methods take such owner ids. ValidateImage reports a
 * flag and an error message as a tuple, so a caller can check a file's name, content type and size
 * before uploading it.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using CalsaBex.Application.DTOs;
using CalsaBex.DomainServices.Models;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 图片领域服务接口
    /// </summary>
    public interface IImagesDomainService : IDomainService, ITransientDependency
    {
        /// <summary>
        /// As constants on the interface, these prefixes are read as
        /// IImagesDomainService.DraftOwnerPrefix or ProfileOwnerPrefix and need no service
        /// instance.
        /// </summary>
        public const string DraftOwnerPrefix = "draft-";
        public const string ProfileOwnerPrefix = "profile-";

        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="file">图片文件流</param>
        /// <param name="sessionId">会话ID</param>
        /// <param name="fileName">文件名</param>
        /// <param name="contentType">内容类型</param>
        /// <param name="currentUserId">当前登录用户 ID</param>
        Task<ImageUploadResponseDto> UploadImageAsync(
            Stream file, 
            string sessionId, 
            string fileName,
            string contentType,
            Guid? currentUserId = null);

        /// <summary>
        /// 判断是否属于草稿图片 owner
        /// </summary>
        bool IsDraftOwnerId(string ownerId);

        /// <summary>
        /// 判断是否属于用户资料图片 owner
        /// </summary>
        bool IsProfileOwnerId(string ownerId);

        /// <summary>
        /// 为当前登录用户生成资料图片 owner
        /// </summary>
        string CreateProfileOwnerId(Guid? currentUserId);

        /// <summary>
        /// 校验当前用户是否可以访问资料图片 owner
        /// </summary>
        Task<bool> CanAccessProfileOwnerAsync(string ownerId, Guid? currentUserId);

        /// <summary>
        /// 评估草稿图片 owner 的访问状态
        /// </summary>
        Task<DraftOwnerAccessState> GetDraftOwnerAccessStateAsync(
            string ownerId,
            Guid? currentUserId,
            bool allowMissing);

        /// <summary>
        /// 删除图片
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        /// <param name="imageId">图片ID</param>
        Task<bool> DeleteImageAsync(string sessionId, string imageId);
        
        /// <summary>
        /// 获取图片信息
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        /// <param name="imageId">图片ID</param>
        Task<ImageInfoDto?> GetImageInfoAsync(string sessionId, string imageId);

        /// <summary>
        /// Resolves a reference carried in a message DTO; the overload below does the same from a
        /// session id and image id pair. Both return null when nothing resolves.
        /// </summary>
        Task<ResolvedSessionImageDto?> ResolveImageReferenceAsync(SessionMessageImageRefDto imageRef);

        Task<ResolvedSessionImageDto?> ResolveImageReferenceAsync(string sessionId, string imageId);

        /// <summary>
        /// 获取会话的所有图片
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        Task<List<ImageInfoDto>> GetSessionImagesAsync(string sessionId);

        /// <summary>
        /// Rewrites a list of message image references for the target session and returns a new
        /// list. The current user id is passed in alongside them.
        /// </summary>
        Task<List<SessionMessageImageRefDto>> NormalizeImageReferencesForSessionAsync(
            string targetSessionId,
            IReadOnlyList<SessionMessageImageRefDto> imageRefs,
            Guid? currentUserId);

        /// <summary>
        /// From here on, each managed-image call takes the nullable current user id first and an
        /// optional cancellation token, unlike the older calls above.
        /// </summary>
        Task<ManagedImageStorageOverview> GetAccessibleImageStorageOverviewAsync(
            Guid? currentUserId,
            CancellationToken cancellationToken = default);

        Task<IReadOnlyList<ManagedImageDescriptor>> QueryAccessibleImagesAsync(
            Guid? currentUserId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike the image resolve calls, the detail and single-delete results are not nullable,
        /// and both need the owner id as well as the image id.
        /// </summary>
        Task<ManagedImageDescriptor> GetAccessibleImageDetailAsync(
            Guid? currentUserId,
            string ownerId,
            string imageId,
            CancellationToken cancellationToken = default);

        Task<ManagedImageDeleteResult> DeleteManagedImageAsync(
            Guid? currentUserId,
            string ownerId,
            string imageId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Bulk delete takes a list of owner and image targets and returns one aggregate result
        /// instead of a bool per image.
        /// </summary>
        Task<ManagedImageBulkDeleteResult> DeleteManagedImagesAsync(
            Guid? currentUserId,
            IReadOnlyList<ManagedImageDeleteTarget> targets,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 验证图片文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="contentType">内容类型</param>
        /// <param name="fileSize">文件大小</param>
        (bool IsValid, string ErrorMessage) ValidateImage(string fileName, string contentType, long fileSize);
    }
}
