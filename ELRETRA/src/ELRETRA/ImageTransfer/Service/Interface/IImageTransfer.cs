/*
 * Declares the WCF service contract for sending image data with its original and target picture
 * names and an organisation id, and for removing a picture by name and organisation.
 */
namespace ELRETRA.ImageTransfer.Service.Interface
{
  using System.ServiceModel;

  [ServiceContract(Namespace = "http://www.vendor.example/")]
  public interface IImageTransfer
  {
    /// <summary>
    /// 暴露服务接口(上传图片)
    /// </summary>
    /// <param name="imageSlice">上传的内容数据</param>
    /// <returns>上传结果</returns>
    [OperationContract(IsOneWay = false)]
    bool Transfer(byte[] imageSlice, string orgpicname, string picturename, string puborgid);

    /// <summary>
    /// One-way, so the caller gets no return value and no fault when the removal fails on the
    /// service.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void Erase(string picturename, string puborgid);
  }
}
