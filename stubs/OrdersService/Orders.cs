// Stand-in for a web service that Marshal SOAP Router calls: the sample service Orders, over a few
// in-memory orders, with the same web methods for its SOAP (.asmx) and its WCF form.
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Web.Services;
using System.Xml;

namespace OrdersService
{
	[DataContract]
	public class Order
	{
		[DataMember]
		public int Id { get; set; }
		[DataMember]
		public string Customer { get; set; }
		[DataMember]
		public decimal Total { get; set; }
		[DataMember]
		public DateTime Placed { get; set; }
		[DataMember]
		public bool Paid { get; set; }
	}

	[ServiceContract(Name = "Orders")]
	public interface IOrders
	{
		[OperationContract]
		Order[] ByCustomer(string customer);
		[OperationContract]
		Order ById(int id);
		[OperationContract]
		decimal TotalByCustomer(string customer);
	}

	[WebService(Namespace = Orders.Namespace)]
	[ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
	public class Orders : IOrders, IMetadataExchange
	{
		public const string Namespace = "http://tempuri.org/";

		private static readonly Order[] Records = new Order[]
		{
			new Order { Id = 1, Customer = "Ann", Total = 12.50m, Placed = new DateTime(2026, 1, 5, 9, 30, 0), Paid = true },
			new Order { Id = 2, Customer = "Bob", Total = 3m, Placed = new DateTime(2026, 2, 10, 14, 0, 0), Paid = false },
			new Order { Id = 3, Customer = "Ann", Total = 7.25m, Placed = new DateTime(2026, 3, 15, 18, 45, 0), Paid = false },
		};

		[WebMethod]
		public Order[] ByCustomer(string customer)
		{
			return Records.Where(o => o.Customer == customer).ToArray();
		}

		[WebMethod]
		public Order ById(int id)
		{
			return Records.FirstOrDefault(o => o.Id == id);
		}

		[WebMethod]
		public decimal TotalByCustomer(string customer)
		{
			return Records.Where(o => o.Customer == customer).Sum(o => o.Total);
		}

		/// <summary>
		/// Answers a WS-MetadataExchange Get with the WSDL of the service's Orders endpoint.
		/// </summary>
		public Message Get(Message request)
		{
			WsdlExporter exporter = new WsdlExporter();
			exporter.ExportEndpoint(OperationContext.Current.Host.Description.Endpoints.Find(typeof(IOrders)));
			return Message.CreateMessage(request.Version, "http://schemas.xmlsoap.org/ws/2004/09/transfer/GetResponse", new MetadataWriter(exporter.GetGeneratedMetadata()));
		}

		public IAsyncResult BeginGet(Message request, AsyncCallback callback, object state)
		{
			throw new NotSupportedException();
		}

		public Message EndGet(IAsyncResult result)
		{
			throw new NotSupportedException();
		}

		private class MetadataWriter : BodyWriter
		{
			private readonly MetadataSet _metadata;

			public MetadataWriter(MetadataSet metadata) : base(true)
			{
				this._metadata = metadata;
			}

			protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
			{
				this._metadata.WriteTo(writer);
			}
		}
	}
}
