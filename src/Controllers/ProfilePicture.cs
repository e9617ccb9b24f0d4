using System.IO;
using System.Linq;
using System.Web;

namespace FitnessTime.Controllers
{
    // The kinds of picture a profile may upload; the profile forms save no other file
    public static class ProfilePicture
    {
        static readonly string[] Extensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        public static bool IsImage(HttpPostedFileBase file)
        {
            // The extension is lowercased before comparing, so ".JPG" passes; a file name with no
            // extension fails.
            return Extensions.Contains(Path.GetExtension(file.FileName).ToLower());
        }
    }
}
