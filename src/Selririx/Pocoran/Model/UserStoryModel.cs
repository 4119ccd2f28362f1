/*
 * Tracks which story a user is on and which package of it they have reached. SetStoryPackageId
 * changes the package locally first, sends it through UserStoryUpdateDao, and restores the earlier
 * value if the request fails. GetStory and IsLastPackage read the story master from
 * ServerMasterManager.
 */
namespace Selririx.Pocoran.Model
{
    using System;
    using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Dao;


    [Serializable]
    public class UserStoryModel
    {
        public long storyId;
        public long packageId;

        private long _packageId;

        public long StoryId
        {
            get
            {
                return this.storyId;
            }
        }


        public long PackageId
        {
            get
            {
                return this.packageId;
            }
        }

        public bool IsCharacterCreateStory
        {
            get
            {
                // Story id 0 marks the character-create story.
                return this.StoryId == 0;
            }
        }

        public void SetStoryPackageId(long packageId, Action onComplete = null, Action<System.Exception> onError = null)
        {
            // When the package is unchanged, onComplete runs at once and no request is sent.
            if (this.PackageId == packageId)
            {
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }

            // The earlier value is kept in _packageId for the error callback to restore; the new
            // value is already visible before the server answers.
            this._packageId = this.packageId;
            this.packageId = packageId;
            var dao = new UserStoryUpdateDao();

            dao.Request(this.StoryId, packageId, onComplete, (error) =>
            {
                this.packageId = _packageId;

                if (onError != null)
                {
                    onError(error);
                }
            });
        }

        public StoryModel GetStory()
        {
            return ServerMasterManager.Instance.GetStory(StoryId);
        }

        public bool IsLastPackage()
        {
            // True when this package equals LastPackageId of the master story.
            return GetStory().LastPackageId == PackageId;
        }
    }
}
