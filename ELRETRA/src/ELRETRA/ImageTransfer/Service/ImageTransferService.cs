/*
 * Stores uploaded image bytes as JPEG files under a configured base folder plus a per-organization
 * subfolder, and deletes such files on request. Transfer decodes the bytes, writes the image under
 * the new name and removes any file under the old name when the two differ, while Erase removes
 * one named file. Both methods build their paths from the same config setting, separator and
 * extension, and check every path with IsUnderBase before touching the disk. Failures come back as
 * false from Transfer and are swallowed by Erase, so neither method throws to the caller.
 */
using System;
using ELRETRA.ImageTransfer.Service;
using ELRETRA.ImageTransfer.Service.Interface;
using System.Configuration;
using System.ServiceModel;
using System.IO;
using System.Drawing;
using ELRETRA.EntLibIntegration;
using System.Drawing.Imaging;

namespace ELRETRA.ImageTransfer.Service
{
    //=============================================
    /// <remarks>
    /// 图片传输服务类。
    /// </remarks>
    //===============================================
    //采用单一服务模式
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ImageTransferService:IImageTransfer
    {

        //===========ImageTransferService构造函数 Start=============
        /// <summary>
        /// ImageTransferService构造函数
        /// </summary>
        //===============================================
        public ImageTransferService()
        {

        }
        //===========ImageTransferService构造函数 End===============

        //===========上传图像传送帧 Start=============
        /// <summary>
        /// 上传图像传送帧
        /// </summary>
        /// <param name="imageSlice">图像片段</param>
        /// <param name="orgpicname">上传的图片名称</param>
        /// <param name="picturename">保存的图片名称</param>
        /// <returns>逻辑成败</returns>
        //===============================================
        public bool Transfer(byte[] imageSlice, string orgpicname, string picturename, string puborgid)
        {
            Image img = null;
            String filepath = "";
            string orgfile="";
            try
            {
                //获取图片保存路径
                string basePath = ConfigurationManager.AppSettings[WXModel.imgEntity.picpath_par_name];
                // Plain concatenation: any separator between the base path and puborgid has to
                // come from the configured value itself.
                filepath = basePath + puborgid;
                orgfile=filepath+ WXModel.imgEntity.picture_path_split_code +orgpicname + WXModel.imgEntity.picture_define_form;
                //获取图片所省略路径的文件名
                string file = filepath + WXModel.imgEntity.picture_path_split_code + picturename + WXModel.imgEntity.picture_define_form;

                // puborgid, orgpicname and picturename all come from the caller and could contain
                // relative segments such as "..". Each path that resolves outside the base folder
                // returns false before any folder is created or file written.
                if (!IsUnderBase(basePath, filepath) || !IsUnderBase(basePath, orgfile) || !IsUnderBase(basePath, file))
                {
                    return false;
                }

                // The whole byte array is read as one image, so imageSlice must hold a complete
                // encoded picture, not a fragment.
                using (MemoryStream ms = new MemoryStream(imageSlice))
                {
                    // The folder is created only after the path checks pass, so a rejected name
                    // leaves nothing behind on disk.
                    if (!Directory.Exists(filepath))
                    {
                        Directory.CreateDirectory(filepath);
                    }
                    // The Bitmap constructor throws on bytes that are not a decodable image, and
                    // the catch below turns that into false. The Bitmap reads from ms, so the
                    // stream has to stay open until Save finishes, which the using block ensures.
                    img = new Bitmap(ms);

                    //保存图片
                    img.Save(file,ImageFormat.Jpeg);
                    img.Dispose();

                    //删除临时图
                    if (File.Exists(orgfile) && orgfile != file)
                    {
                        // The old file is deleted only when its path differs from the new one. If
                        // orgpicname equals picturename, the freshly saved file overwrote the old
                        // one and is kept.
                        File.Delete(orgfile);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                //返回失败
                return false;
        }
        }
        //===========上传图像传送帧 End=============

        //===========删除图像传送帧 Start=============
        /// <summary>
        /// 删除图像传送帧
        /// </summary>
        /// <param name="picturename">保存的图片名称</param>
        //===============================================
        public void Erase(string picturename, string puborgid)
        {

            string filepath = "";
            try
            {
                //获取图片保存路径
                string basePath = ConfigurationManager.AppSettings[WXModel.imgEntity.picpath_par_name];
                // Built exactly like the saved-file path in Transfer, so the same picturename and
                // puborgid address the file that Transfer wrote.
                filepath = basePath + puborgid + WXModel.imgEntity.picture_path_split_code + picturename + WXModel.imgEntity.picture_define_form;

                // A path outside the base folder is ignored without any signal to the caller.
                if (!IsUnderBase(basePath, filepath))
                {
                    return;
                }

                //删除原图
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }


            }
            catch (Exception ex)
            {

            }

        }
        //===========删除图像传送帧 End=============

        private static bool IsUnderBase(string basePath, string path)
        {
            // With no configured base path the root is the process's current directory with one
            // trailing separator, e.g. "C:\app\" trimmed to "C:\app" and then "C:\app\" again.
            // Relative file paths built from an empty base resolve against that same directory.
            string root = string.IsNullOrEmpty(basePath)
                ? Directory.GetCurrentDirectory().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar
                : Path.GetFullPath(basePath);
            // GetFullPath collapses "..": with root "D:\img\", the path "D:\img\..\other\a.jpg"
            // becomes "D:\other\a.jpg" and fails the prefix test. The comparison is ordinal and
            // ignores case, so "d:\IMG\x.jpg" passes.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

    }
}
