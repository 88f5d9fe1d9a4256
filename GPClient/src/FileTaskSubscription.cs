/*
 * Declares handler signatures for sync upload, download, delete and rename events, each pairing a
 * path string with an entity.
 */
using GPClient.Entity;

namespace GPClient
{
    public delegate void SyncUploadEventHandler(string file, ClientFolderInfo folder);

    public delegate void SyncDownloadEventHandler(ClientFileInfo file, string path);

    public delegate void SyncDeleteEventHandler(string path, DirectoryItem item);

    public delegate void SyncRenameEventHandler(string path, string newPath, DirectoryItem item);
}
