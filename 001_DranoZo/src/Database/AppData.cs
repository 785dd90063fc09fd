/*
 * Holds one shared SQLite connection and one repository object per table, and exposes them through
 * a process-wide instance that is created on first use. The first read of Instance builds the
 * object with a database file named DranoZo.sqlite in the local application data folder. The
 * constructor opens the connection first and then passes that same connection to every repository,
 * so all of them share the connection and its settings. Callers reach data through Instance
 * followed by a repository property. Instance can also be assigned, which changes the object that
 * later reads return.
 */
using System;
using System.IO;
using DranoZo.Database.Repositories;
using SQLite;

namespace DranoZo.Database
{
    public class AppData
    {
        /// <summary>
        /// Volatile so that a thread which sees a non-null reference in the unlocked check in
        /// Instance also sees the fully constructed object, which double-checked locking relies on.
        /// </summary>
        private static volatile AppData instance;
        /// <summary>
        /// Lock object that guards creation in Instance, so concurrent first reads build only one
        /// AppData and one connection.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// The single connection shared by every repository built in the constructor. DateTime
        /// values are stored as ticks, so every table written through it uses that format.
        /// </summary>
        private readonly SQLiteAsyncConnection _sqlConnection;

        /// <summary>
        /// Repository fields are assigned only in the constructor, and each getter returns its
        /// field unchanged. A field stays null if the constructor failed before it reached that
        /// repository.
        /// </summary>
        private JobRepository _jobRepository;
        private OrderRepository _orderRepository;
        private ApiQueueRepository _apiQueueRepository;
        private DriverRepository _driverRepository;
        private DriverEventRepository _driverEventRepository;
        private JobEventRepository _jobEventRepository;
        private PhotoRepository _photoRepository;
        private AreaRepository _areaRepository;
        private ConfigSettingRepository _configSettingRepository;
        private DriverActionLogRepository _driverActionLogRepository;
        private OngoingDeliveryRepository _ongoingDeliveryRepository;
        private EarningRepostRepository _earingReportRepository;
        private StateRepository _stateRepository;
        private SlotRepository _slotRepository;
        private BookingDayRepository _bookingDayRepository;
        private DeviceInformationRepository _deviceInformationRepository;
        private FaqRepository _faqRepository;
        private TimeZoneRepository _timeZoneRepository;
        private PickupPointRepository _pickupPointRepository;
        private RegionRepository _regionRepository;

        public JobRepository Job
        {
            get
            {
                return _jobRepository;
            }
        }

        public OrderRepository Order
        {
            get 
            { 
                return _orderRepository; 
            }
        }

        public ApiQueueRepository ApiQueue
        { 
            get 
            { 
                return _apiQueueRepository; 
            } 
        }       

        public DriverRepository Driver
        {
            get 
            { 
                return _driverRepository; 
            }
        }

        public DriverEventRepository DriverEvent
        {
            get 
            { 
                return _driverEventRepository; 
            }
        }

        public JobEventRepository JobEvent
        {
            get 
            { 
                return _jobEventRepository; 
            }
        }

        public PhotoRepository Photo
        {
            get 
            { 
                return _photoRepository; 
            }
        }

        public AreaRepository Area
        {
            get
            {
                return _areaRepository;
            }
        }

        public ConfigSettingRepository ConfigSetting
        {
            get
            {
                return _configSettingRepository;
            }
        }

        


        public DriverActionLogRepository DriverActionLog
        {
            get
            {
                return _driverActionLogRepository;
            }

        }


        public OngoingDeliveryRepository OngoingDeliveryRepository
        {
            get
            {
                return _ongoingDeliveryRepository;
            }

        }

        public EarningRepostRepository EaringReport
        {
            get
            {
                return _earingReportRepository;
            }

        }

        public StateRepository State
        {
            get
            {
                return _stateRepository;
            }

        }

        public SlotRepository Slot
        {
            get
            {
                return _slotRepository;
            }

        }

        public BookingDayRepository BookingDay
        {
            get
            {
                return _bookingDayRepository;
            }

        }

        public DeviceInformationRepository DeviceInformation
        {
            get
            {
                return _deviceInformationRepository;
            }

        }
        public FaqRepository Faq
        {
            get
            {
                return _faqRepository;
            }
        }

        public TimeZoneRepository TimeZone
        {
            get
            {
                return _timeZoneRepository;
            }
        }

        public PickupPointRepository PickupPoint
        {
            get
            {
                return _pickupPointRepository;
            }
        }


        public RegionRepository Region
        {
            get
            {
                return _regionRepository;
            }
        }

        VehicleRepository _vehicleRepository;
        public VehicleRepository Vehicle
        {
            get
            {
                return _vehicleRepository;
            }
        }

        ReturnReasonRepository _returnReasonRepository;
        public ReturnReasonRepository ReturnReason
        {
            get
            {
                return _returnReasonRepository;
            }
        }

        JobSettingRepository _jobSettingRepository;
        public JobSettingRepository JobSetting
        {
            get
            {
                return _jobSettingRepository;
            }
        }


        VehicleOptionRepository _vehicleOptionRepository;
        public VehicleOptionRepository VehicleOption
        {
            get
            {
                return _vehicleOptionRepository;
            }
        }

        NotificationSettingRepository _notificationSettingRepository;
        public NotificationSettingRepository NotificationSetting
        {
            get
            {
                return _notificationSettingRepository;
            }
        }

        JourneyEtaDetailsRepository _journeyEtaDetailsRepository;
        public JourneyEtaDetailsRepository JourneyEtaDetails
        {
            get
            {
                return _journeyEtaDetailsRepository;
            }
        }

        SignalRConnectionPerformanceRepository _signalRConnectionPerformanceRepository;
        public SignalRConnectionPerformanceRepository SignalRConnectionPerformance
        {
            get
            {
                return _signalRConnectionPerformanceRepository;
            }
        }

        AcceptedDeliveryRepository _acceptedDeliveryRepository;
        public AcceptedDeliveryRepository AcceptedDelivery
        {
            get
            {
                return _acceptedDeliveryRepository;
            }
        }
        private AnnouncementsRepository _announcementsRepository;
        public AnnouncementsRepository AnnouncementsRepository
        {

            get
            {
                return _announcementsRepository;
            }
        }

        private StatsRepository _statsRepository;
        public StatsRepository StatsRepository
        {

            get
            {
                return _statsRepository;
            }
        }




        /// <summary>
        /// Module name sent with exceptions reported from the constructor.
        /// </summary>
        readonly string _strModuleName = "AppData";
        /// <summary>
        /// Builds the connection for dbPath and then each repository in turn. The repository
        /// constructors shown wait for their table to be created, so this constructor blocks until
        /// those tables exist. If any step throws, the exception is reported and the object is
        /// still returned. The failing repository and every later one are left null; for example, a
        /// failure in SlotRepository leaves Slot, BookingDay and all repositories built after them
        /// null.
        /// </summary>
        public AppData(string dbPath)
        {
            try
            {
                // Created first because every repository below takes it in its constructor.
                _sqlConnection = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
                _jobRepository = new JobRepository(_sqlConnection);
                _orderRepository = new OrderRepository(_sqlConnection);
                _apiQueueRepository = new ApiQueueRepository(_sqlConnection);
                _driverRepository = new DriverRepository(_sqlConnection);
                _jobEventRepository = new JobEventRepository(_sqlConnection);
                _driverEventRepository = new DriverEventRepository(_sqlConnection);
                _photoRepository = new PhotoRepository(_sqlConnection);
                _areaRepository = new AreaRepository(_sqlConnection);
                _configSettingRepository = new ConfigSettingRepository(_sqlConnection);
                _driverActionLogRepository = new DriverActionLogRepository(_sqlConnection);
                _ongoingDeliveryRepository = new OngoingDeliveryRepository(_sqlConnection);
                _earingReportRepository = new EarningRepostRepository(_sqlConnection);
                _stateRepository = new StateRepository(_sqlConnection);
                _slotRepository = new SlotRepository(_sqlConnection);
                _bookingDayRepository = new BookingDayRepository(_sqlConnection);
                _deviceInformationRepository = new DeviceInformationRepository(_sqlConnection);
                _faqRepository = new FaqRepository(_sqlConnection);
                _timeZoneRepository = new TimeZoneRepository(_sqlConnection);
                _regionRepository = new RegionRepository(_sqlConnection);
                _vehicleRepository = new VehicleRepository(_sqlConnection);
                _returnReasonRepository = new ReturnReasonRepository(_sqlConnection);
                _jobSettingRepository = new JobSettingRepository(_sqlConnection);
                _vehicleOptionRepository = new VehicleOptionRepository(_sqlConnection);
                _notificationSettingRepository = new NotificationSettingRepository(_sqlConnection);
                // The order of construction here decides which repositories are set after a
                // failure, not the order of the field declarations. For example, PickupPoint is
                // built after Region even though it is declared before it.
                _pickupPointRepository = new PickupPointRepository(_sqlConnection);
                _journeyEtaDetailsRepository = new JourneyEtaDetailsRepository(_sqlConnection);
                _signalRConnectionPerformanceRepository = new SignalRConnectionPerformanceRepository(_sqlConnection);
                _announcementsRepository =new AnnouncementsRepository(_sqlConnection);
                _statsRepository = new StatsRepository(_sqlConnection);
                _acceptedDeliveryRepository = new AcceptedDeliveryRepository(_sqlConnection);
            }
            catch (Exception ex)
            {
                // Reports the failure and lets construction finish; nothing is rethrown to the
                // caller.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }          
            
                      
        }

        /// <summary>
        /// Creates the shared instance on first read using double-checked locking. The unlocked
        /// test skips the lock once the instance exists. The second test inside the lock stops a
        /// thread that was waiting on the lock from building a second instance after another thread
        /// has finished.
        /// </summary>
        public static AppData Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            // The database file is placed in the per-user local application data
                            // folder returned by Environment.GetFolderPath, and the file name is
                            // fixed.
                            instance = new AppData(Path.Combine(Environment.GetFolderPath(
                                                Environment.SpecialFolder.LocalApplicationData),
                                                "DranoZo.sqlite"));                            
                        }
                    }
                }

                return instance;
            }
            // Assignment replaces the shared instance without taking the lock. Later reads return
            // the assigned object, and assigning null makes the next read build a new instance
            // from the default path.
            set { instance = value; }
        }
    }
}
